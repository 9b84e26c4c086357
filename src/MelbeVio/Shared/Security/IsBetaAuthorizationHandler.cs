/*
 * Marker requirement for the beta policy and the handler that checks it.
 */
using Microsoft.AspNetCore.Authorization;

namespace MelbeVio.Shared.Security;

public class IsBetaRequirement : IAuthorizationRequirement
{
}

/// <summary>Passes users whose "beta" claim is true.</summary>
public class IsBetaAuthorizationHandler : AuthorizationHandler<IsBetaRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, IsBetaRequirement requirement)
    {
        // bool.TryParse ignores case, so "True" passes; a missing claim gives null, which fails to
        // parse, and leaving the context unsucceeded denies the user.
        if (bool.TryParse(context.User.FindFirst("beta")?.Value, out var isBeta) && isBeta)
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}
