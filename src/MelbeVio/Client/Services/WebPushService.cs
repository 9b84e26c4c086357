/*
 * Wraps web push functions on a JavaScript object through JS interop, and stores or removes the
 * browser's PushSubscription on the server at /api/pushsubscription. A subscription returned by
 * RequestSubscription is the value passed to SaveToServer and DeleteFromServer. Deleting also asks
 * the script to disable the permission.
 */
using MelbeVio.Shared;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace MelbeVio.Client.Services
{
    public class WebPushService
    {
        private readonly HttpClient _httpClient;
        private readonly IJSRuntime _jsRuntime;

        /// <summary>
        /// Every interop call names a function under this global path.
        /// </summary>
        private readonly string _BaseObjectContainer = "window.webPushBlazor";

        public WebPushService(HttpClient httpClient, IJSRuntime jsRuntime)
        {
            _httpClient = httpClient;
            _jsRuntime = jsRuntime;
        }

        public async Task<PushSubscription> RequestSubscription() => await _jsRuntime.InvokeAsync<PushSubscription>($"{_BaseObjectContainer}.requestSubscription");

        public async Task<bool> HasPushEnabled() => await _jsRuntime.InvokeAsync<bool>($"{_BaseObjectContainer}.hasPushEnabled");

        public async Task<bool> HasPushSupport() => await _jsRuntime.InvokeAsync<bool>($"{_BaseObjectContainer}.hasPushSupport");

        public async Task SaveToServer(PushSubscription pushSubscription)
        {
            // The response is discarded; only failures that throw reach the caller.
            await _httpClient.PostAsJsonAsync("/api/pushsubscription", pushSubscription);
        }

        /// <summary>
        /// Passes the unread count to the script, which sets the badge.
        /// </summary>
        public async Task SetBadgeNumber(int unreadCount) => await _jsRuntime.InvokeVoidAsync($"{_BaseObjectContainer}.setBadgeNumber", unreadCount);

        /// <summary>
        /// HttpClient's DeleteAsync cannot carry a body, so the request is built by hand to send
        /// the serialized subscription as JSON.
        /// </summary>
        public async Task DeleteFromServer(PushSubscription pushSubscription)
        {
            using HttpRequestMessage request = new HttpRequestMessage
            {
                Method = HttpMethod.Delete,
                RequestUri = new Uri("/api/pushsubscription", UriKind.RelativeOrAbsolute),
                Content = new StringContent(JsonSerializer.Serialize(pushSubscription), Encoding.UTF8, "application/json")
            };

            using var response = await _httpClient.SendAsync(request);
            // Runs after the server call regardless of its status, but is skipped if SendAsync
            // throws.
            await _jsRuntime.InvokeVoidAsync($"{_BaseObjectContainer}.disablePermission");
        }

        public async Task ClearNotifications() => await _jsRuntime.InvokeVoidAsync($"{_BaseObjectContainer}.clearNotifications");
    }
}
