/*
 * Rebuilds the role claims of a signed-in user after the base factory has built the principal. Any
 * claims of the identity's role claim type are removed and replaced with claims read from the
 * account's extra property of that name. A JSON array gives one claim per element, and a plain
 * value gives a single claim. Users who are not authenticated, or who have no role claims at all,
 * are returned unchanged.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication.Internal;


namespace MelbeVio.Client
{
    public class CustomUserFactory : AccountClaimsPrincipalFactory<RemoteUserAccount>
    {
        public CustomUserFactory(IAccessTokenProviderAccessor accessor)
            : base(accessor)
        {
        }

        public override async ValueTask<ClaimsPrincipal> CreateUserAsync(RemoteUserAccount account, RemoteAuthenticationUserOptions options)
        {
            var initialUser = await base.CreateUserAsync(account, options);

            if (initialUser.Identity!.IsAuthenticated)
            {
                var userIdentity = (ClaimsIdentity)initialUser.Identity;

                var roleClaims = userIdentity
                    .FindAll(userIdentity.RoleClaimType)
                    .ToArray();

                // Replacement only starts when the base factory produced at least one role claim,
                // so an account without one keeps no role claims.
                if (roleClaims is not null && roleClaims.Any())
                {
                    foreach (var existingClaim in roleClaims)
                        userIdentity.RemoveClaim(existingClaim);

                    var rolesElem = account.AdditionalProperties[userIdentity.RoleClaimType];
                    if (rolesElem is JsonElement element)
                    {
                        // For example, a roles value of ["Admin","Pilot"] becomes two claims of
                        // type options.RoleClaim, while "Admin" alone becomes one.
                        if (element.ValueKind == JsonValueKind.Array)
                            foreach (var role in element.EnumerateArray())
                                userIdentity.AddClaim(new Claim(options.RoleClaim, role.GetString()!));
                        else
                            userIdentity.AddClaim(new Claim(options.RoleClaim, element.GetString()!));
                    }
                }

            }
            return initialUser;
        }
    }
}
