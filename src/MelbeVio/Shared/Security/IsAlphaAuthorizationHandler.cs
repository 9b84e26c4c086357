/*
 * Marker requirement for the alpha policies and the handler that checks it.
 */
using Microsoft.AspNetCore.Authorization;

namespace MelbeVio.Shared.Security;

public class IsAlphaRequirement : IAuthorizationRequirement
{
}

/// <summary>Passes users whose "alpha" claim is true.</summary>
public class IsAlphaAuthorizationHandler : AuthorizationHandler<IsAlphaRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, IsAlphaRequirement requirement)
    {
        // bool.TryParse ignores case, so "True" passes; a missing claim gives null, which fails to
        // parse, and leaving the context unsucceeded denies the user.
        if (bool.TryParse(context.User.FindFirst("alpha")?.Value, out var isAlpha) && isAlpha)
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}
