using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using System.Threading.Tasks;
using MelbeVio.Shared.Google;

namespace MelbeVio.Client.Pages
{
    [Authorize]
    [Layout(typeof(Shared.MainLayout))]
    [Route("/settings")]
    public class Settings : ComponentBase
    {
        private CalendarSetting? _setting;
        private string? _googleConnectUrl;
        private List<Calendar>? _calendars;
        private bool _pushNotificationsEnabled;


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div class=\"header-large-title mb-4\"><h1 class=\"title\">Settings</h1>\n  <h4 class=\"subtitle mt-1\">Here you can adjust your personal settings.</h4></div>");
            if (_setting is null)
            {
                __builder.OpenComponent<MelbeVio.Client.Shared.SpinnerWithOverlay>(1);
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(2, "ul");
                __builder.AddAttribute(3, "class", "listview simple-listview");
                __builder.OpenElement(4, "li");
                __builder.AddMarkupContent(5, "<div><header>Push Notifications</header></div>");

                if (HasPushSupport) {

                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "form-check form-switch");
                __builder.OpenElement(8, "input");
                __builder.AddAttribute(9, "class", "form-check-input");
                __builder.AddAttribute(10, "type", "checkbox");
                __builder.AddAttribute(11, "id", "push-notifications");
                __builder.AddAttribute(12, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnPushNotificationsToggleChanged));
                __builder.AddAttribute(13, "checked", _pushNotificationsEnabled);
                __builder.CloseElement();
                __builder.AddMarkupContent(14, "\n          <label class=\"form-check-label\" for=\"push-notifications\"></label>");
                __builder.CloseElement();
                } else {
                __builder.AddMarkupContent(15, "<span>Your browser/device does not support push notifications.</span>");
                }

                __builder.CloseElement();
                __builder.AddMarkupContent(16, "\n    ");
                __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(17);
                // Only users who meet the CanSyncCalendar policy see the Google Calendar row;
                // other users still see the push notification row.
                __builder.AddComponentParameter(18, "Policy", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("CanSyncCalendar"));
                __builder.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((Microsoft.AspNetCore.Components.Authorization.AuthenticationState context) => (__builder2) =>
                {
                    __builder2.OpenElement(20, "li");
                    __builder2.AddAttribute(21, "class", "d-flex flex-column justify-content-start align-items-start");
                    __builder2.OpenElement(22, "div");
                    __builder2.AddAttribute(23, "class", "d-flex align-items-center justify-content-between w-100");
                    __builder2.AddMarkupContent(24, "<div><header>Google Calendar</header></div>");
                    // The calendar list is loaded in OnInitializedAsync, which has finished by the
                    // time _setting is non-null here. An empty list means no Google account is
                    // linked, so the Connect link is shown instead of the picker.
                    if (_calendars!.Any())
                    {
                        __builder2.OpenElement(25, "div");
                        __builder2.AddAttribute(26, "class", "d-flex align-items-center");
                        __builder2.OpenElement(27, "select");
                        __builder2.AddAttribute(28, "class", "form-control");
                        __builder2.AddAttribute(29, "style", "max-width: 170px");
                        // The calendar choice is locked while syncing is on; turning sync off
                        // clears the Id so a new calendar can be picked.
                        __builder2.AddAttribute(30, "disabled", _setting.SyncEnabled);
                        __builder2.AddAttribute(31, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_setting.Id));
                        // Binding writes the chosen option value straight into _setting.Id; the
                        // blank first option sets it to an empty string, which keeps the sync
                        // switch disabled.
                        __builder2.AddAttribute(32, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<string>(this, __value => _setting.Id = __value, _setting.Id));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.OpenElement(33, "option");
                        __builder2.AddAttribute(34, "value");
                        __builder2.AddContent(35, "Select Calendar...");
                        __builder2.CloseElement();
                        foreach (var calendar in _calendars)
                        {
                            __builder2.OpenElement(36, "option");
                            __builder2.AddAttribute(37, "value", calendar.Id);
                            __builder2.AddContent(38, calendar.Summary);
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(39, "\n              ");
                        __builder2.OpenElement(40, "div");
                        __builder2.AddAttribute(41, "class", "form-check form-switch ms-1");
                        __builder2.OpenElement(42, "input");
                        __builder2.AddAttribute(43, "class", "form-check-input");
                        __builder2.AddAttribute(44, "type", "checkbox");
                        __builder2.AddAttribute(45, "id", "google-sync");
                        __builder2.AddAttribute(46, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.OnGoogleSyncToggleChanged));
                        __builder2.AddAttribute(47, "checked", _setting.SyncEnabled);
                        // Sync can only be switched on once a calendar is chosen, which keeps the
                        // First lookup in OnGoogleSyncToggleChanged from running with an empty Id.
                        __builder2.AddAttribute(48, "disabled", string.IsNullOrEmpty(_setting.Id));
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(49, "\n                <label class=\"form-check-label\" for=\"google-sync\"></label>");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    else
                    {
                        __builder2.OpenElement(50, "a");
                        __builder2.AddAttribute(51, "class", "btn btn-primary");
                        __builder2.AddAttribute(52, "href", _googleConnectUrl);
                        __builder2.AddContent(53, "Connect");
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    // The footer uses _setting.Name, which is filled when sync is turned on and
                    // cleared when it is turned off.
                    if (_setting.SyncEnabled)
                    {
                        __builder2.OpenElement(54, "footer");
                        __builder2.AddAttribute(55, "class", "mt-1");
                        __builder2.AddContent(56, "FlyApp is syncing with your '");
                        __builder2.AddContent(57, _setting.Name);
                        __builder2.AddContent(58, "' Google Calendar.");
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }

        [Inject]
        private HttpClient HttpClient { get; set; } = default!;

        [Inject]
        private Services.WebPushService WebPushService { get; set; } = default!;

        private bool HasPushSupport { get; set; }

        /// <summary>
        /// Loads the calendar setting, the Google connect link and the user's calendars before the
        /// push state, so the first real render has everything the calendar section reads; until
        /// the setting arrives the page shows only the spinner.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _setting = await HttpClient.GetFromJsonAsync<CalendarSetting>("/api/calendar/setting");

            // A stored calendar Id means syncing was saved on the server, so the switch starts on;
            // an empty Id leaves it off.
            if (!string.IsNullOrEmpty(_setting!.Id))
            {
                _setting.SyncEnabled = true;
            }

            _googleConnectUrl = await HttpClient.GetStringAsync("/api/calendar/auth/google");

            _calendars = await HttpClient.GetFromJsonAsync<List<Calendar>>("/api/calendar");

            // The assignment stores HasPushSupport before the && checks, so it is set even when a
            // later check fails. The toggle shows as on only when the device supports push, push
            // is enabled, and the local flag is true, so clearing local storage shows the toggle
            // off.
            if ((HasPushSupport = await WebPushService.HasPushSupport()) && await WebPushService.HasPushEnabled() && await LocalStorage.GetItemAsync<bool>("PushNotificationsEnabled"))
            {
                _pushNotificationsEnabled = true;
            }
        }

        /// <summary>
        /// Both branches ask WebPushService for the current subscription; turning off needs it so
        /// the server knows which subscription to delete. The local flag is written only after the
        /// server call returns, so a failed call leaves the stored flag unchanged.
        /// </summary>
        public async Task OnPushNotificationsToggleChanged(ChangeEventArgs args)
        {
            if (Convert.ToBoolean(args.Value))
            {
                var subscription = await WebPushService.RequestSubscription();
                await WebPushService.SaveToServer(subscription);
                _pushNotificationsEnabled = true;
                await LocalStorage.SetItemAsync<bool>("PushNotificationsEnabled", true);
            }
            else
            {
                var subscription = await WebPushService.RequestSubscription();
                await WebPushService.DeleteFromServer(subscription);
                _pushNotificationsEnabled = false;
                await LocalStorage.SetItemAsync<bool>("PushNotificationsEnabled", false);
            }
            // The handler runs async work, so the explicit re-render makes sure the final toggle
            // state is drawn after all awaits finish.
            StateHasChanged();
        }

        /// <summary>
        /// Turning on looks up the name of the selected calendar and posts the whole setting. First
        /// throws if the Id is no longer in _calendars. Turning off clears the local fields before
        /// the delete request, so the page shows sync off even if the request fails.
        /// </summary>
        public async Task OnGoogleSyncToggleChanged(ChangeEventArgs args)
        {
            if (Convert.ToBoolean(args.Value))
            {
                _setting!.SyncEnabled = true;
                _setting.Name = _calendars!.First(c => c.Id == _setting.Id).Summary;
                await HttpClient.PostAsJsonAsync("/api/calendar/setting", _setting);
            }
            else
            {
                _setting!.Id = String.Empty;
                _setting.Name = String.Empty;
                _setting.SyncEnabled = false;
                await HttpClient.DeleteAsync("/api/calendar/setting");
            }
            StateHasChanged();
        }

        [Inject] Services.ToastService ToastService { get; set; } = default!;
        [Inject] CurrieTechnologies.Razor.Vibration.VibrationService VibrationService { get; set; } = default!;
        [Inject] Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; } = default!;
        [Inject] NavigationManager Navigation { get; set; } = default!;
        [Inject] Services.AppState AppState { get; set; } = default!;
        [Inject] Microsoft.AspNetCore.Components.WebAssembly.Hosting.IWebAssemblyHostEnvironment HostEnvironment { get; set; } = default!;
    }
}
