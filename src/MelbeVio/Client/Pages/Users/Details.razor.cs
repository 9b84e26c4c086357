/*
 * Shows one user, loaded by the route Guid when the page initializes, and sends each edit straight
 * to the users API. Every handler reads user.Id, so none can run before initialization sets user.
 * Only deletion checks the response: it shows a toast on failure, or closes its sheet and returns
 * to the user list.
 */
using System.Net.Http.Json;
using MelbeVio.Shared; 
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using System.Text.Json; 
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims; 
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Components;
using MelbeVio.Client.Services;
using MelbeVio.Client.Shared;

namespace MelbeVio.Client.Pages.Users
{
    [Authorize(Policy = "CanManageUsers")]
    [Route("/users/{id:guid}")]
    [Layout(typeof(MainLayout))]
    public partial class Details 
    {
        [Inject] private HttpClient Http { get; set; }
        [Parameter] public Guid Id { get; set; }

        List<string> roles;

        private User user = null;

        protected override async Task OnInitializedAsync()
        {
            AppState.GoBackEnabled = true;

            // Leading slash makes this path absolute from the HttpClient base address.
            user = await Http.GetFromJsonAsync<User>($"/api/users/{Id}");

            roles = user.Roles;
        }

        /// <summary>
        /// Toggles lock state from the locally loaded IsLockedOut, which is not refreshed after
        /// posting.
        /// </summary>
        async Task Lock(MouseEventArgs args)
        {
            if (user.IsLockedOut)
            {
                await Http.PostAsJsonAsync("api/users/unlock/" + user.Id, new { });
            }
            else if (!user.IsLockedOut)
            {
                await Http.PostAsJsonAsync("api/users/lock/" + user.Id, new { });
            }


        }

       
        async Task MainRoleChanged(ChangeEventArgs args, string roleName)
        {
            await Http.PostAsJsonAsync("api/users/updaterole/" + user.Id, new { RoleName = roleName });
        }

        /// <summary>
        /// HasRole carries the raw control value as sent by the change event.
        /// </summary>
        async Task RoleChanged(ChangeEventArgs args, string roleName)
        {
            await Http.PostAsJsonAsync("api/users/updaterole/" + user.Id, new { RoleName = roleName, HasRole = args.Value });
        }

        async Task CategoryChanged(ChangeEventArgs args)
        {
            await Http.PostAsJsonAsync("/api/users/setcategory/" + user.Id, new { Category = args.Value.ToString() });
        }

        ActionSheet RemoveUserActionSheet;
        ActionButton RemoveUserButton;
        /// <summary>
        /// The button stays busy only while the DELETE is in flight, and is reset before success is
        /// checked.
        /// </summary>
        async Task RemoveUser(MouseEventArgs args)
        {
            RemoveUserButton.ChangeBusyState(true);
            var response = await Http.DeleteAsync("/api/users/" + user.Id);

            RemoveUserButton.ChangeBusyState(false);
            if (!response.IsSuccessStatusCode)
            {
                ToastService.ShowToast("Failed to delete user.");
                return;
            }
            await RemoveUserActionSheet.Hide();

            // Runs only after the sheet's Hide has completed, so navigation follows it by 150 ms.
            await Task.Delay(150);

            Navigation.NavigateTo("/users", false);
        }

    }
}
