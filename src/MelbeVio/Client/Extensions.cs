/*
 * Lets callers holding an authentication state task read the user's first name through the
 * ClaimsPrincipal extension.
 */
using Microsoft.AspNetCore.Components.Authorization;
using MelbeVio.Client.Infrastructure;


namespace MelbeVio.Client
{

    public static class Extensions
    {
        public static async Task<string> GetFirstName(this Task<AuthenticationState> authenticationStateTask)
        {
            AuthenticationState authenticationState = await authenticationStateTask;
            return authenticationState.User.GetFirstName();
        }
    }
}
