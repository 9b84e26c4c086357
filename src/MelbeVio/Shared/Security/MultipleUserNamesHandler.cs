/*
 * A requirement carrying allowed user names, and a handler that succeeds when the user's "name"
 * claim matches one of them, ignoring case.
 */
using Microsoft.AspNetCore.Authorization;

namespace MelbeVio.Shared.Security;

public class MultipleUserNamesRequirement : IAuthorizationRequirement
{
    /// <summary>
    /// With params, callers list the names inline; passing none gives an empty list, which no user
    /// can match.
    /// </summary>
    public MultipleUserNamesRequirement(params string[] userNames)
    {
        UserNames = userNames;
    }

    public IReadOnlyList<string> UserNames { get; }
}

/// <summary>Passes users whose "name" claim is one of the requirement's user names.</summary>
public class MultipleUserNamesHandler : AuthorizationHandler<MultipleUserNamesRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, MultipleUserNamesRequirement requirement)
    {
        // Only the first "name" claim is compared.
        var name = context.User.FindFirst("name")?.Value;
        if (name != null && requirement.UserNames.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}
