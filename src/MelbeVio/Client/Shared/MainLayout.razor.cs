using MelbeVio.Client.Services;
using MelbeVio.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.SignalR.Client;

namespace MelbeVio.Client.Shared;

/// <summary>
/// The page frame: header, side and bottom menus, toasts, the push request, onboarding and the
/// beta ribbon around the routed page. It also tells AppState when the server says data changed.
/// </summary>
public partial class MainLayout : IAsyncDisposable
{
    [Inject] private HttpClient Http { get; set; }
    [Inject] private AppState AppState { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private IAccessTokenProvider TokenProvider { get; set; }

    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; } = null!;

    private HubConnection _hubConnection;
    private bool _showOnBoarding;

    protected override async Task OnInitializedAsync()
    {
        var user = (await AuthenticationStateTask).User;
        if (user.Identity?.IsAuthenticated != true)
        {
            return;
        }

        _hubConnection = new HubConnectionBuilder()
            .WithUrl(Navigation.ToAbsoluteUri("/hubs/data"), options => options.AccessTokenProvider = GetAccessToken)
            .WithAutomaticReconnect()
            .Build();
        _hubConnection.On("DataChanged", AppState.DataChanged);
        try
        {
            await _hubConnection.StartAsync();
        }
        catch (Exception)
        {
            // Without the hub the pages still work; they just do not refresh by themselves.
        }

        // Onboarding asks for what the profile and address still lack.
        var profile = await Http.GetFromJsonAsync<Profile>("/api/users/profile");
        var address = await Http.GetFromJsonAsync<Address>("/api/users/address");
        _showOnBoarding = profile != null && address != null
            && (string.IsNullOrEmpty(profile.PhoneNumber) || profile.Gender == null
                || string.IsNullOrEmpty(address.Street) || string.IsNullOrEmpty(address.Zip)
                || string.IsNullOrEmpty(address.City) || string.IsNullOrEmpty(address.Country));
    }

    private async Task<string> GetAccessToken()
    {
        var result = await TokenProvider.RequestAccessToken();
        return result.TryGetToken(out var token) ? token.Value : null;
    }

    public async ValueTask DisposeAsync()
    {
        if (_hubConnection != null)
        {
            await _hubConnection.DisposeAsync();
        }
    }
}
