/*
 * Renders a settings page for signed-in users with a push notification switch and, for users who
 * meet the CanSyncCalendar policy, a calendar sync control. OnInitializedAsync loads the saved
 * calendar setting, a connect URL and the calendar list from the server API, then checks push
 * support, push state and a local storage flag. BuildRenderTree reads the fields filled there and
 * shows a spinner until the setting has arrived. The two change handlers update the same fields,
 * call the push service or the calendar API, and then ask for a re-render.
 */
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
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using MelbeVio.Shared.Google;

namespace MelbeVio.Client.Pages
{
    [Authorize]
    [Layout(typeof(Shared.MainLayout))]
    [Route("/settings")]
    public class Settings : ComponentBase
    {
        /// <summary>
        /// Stays null until the first request in OnInitializedAsync returns; BuildRenderTree treats
        /// null as still loading, so the markup below it can read the setting without null checks.
        /// </summary>
        private CalendarSetting? _setting;
        /// <summary>
        /// Target of the Connect link, which is shown only when the calendar list is empty.
        /// </summary>
        private string? _googleConnectUrl;
        /// <summary>
        /// An empty list means no calendars are available, so the page shows the Connect link
        /// instead of the selector and sync switch.
        /// </summary>
        private List<Calendar>? _calendars;
        /// <summary>
        /// Drives the checked state of the push switch; set only when support, browser state and
        /// the stored flag all agree, or by the toggle handler.
        /// </summary>
        private bool _pushNotificationsEnabled;


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"header-large-title mb-4\"><h1 class=\"title\">Settings</h1>\n  <h4 class=\"subtitle mt-1\">Here you can adjust your personal settings.</h4></div>");
            // Shows a spinner overlay in place of both settings while the setting is still
            // loading.
            if (_setting is null)
            {
                builder.OpenComponent<Shared.SpinnerWithOverlay>(1);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(2, "ul");
                builder.AddAttribute(3, "class", "listview simple-listview");
                builder.OpenElement(4, "li");
                builder.AddMarkupContent(5, "<div><header>Push Notifications</header></div>");

                // HasPushSupport is false until initialization has checked the browser, so the
                // unsupported message can show before that check finishes.
                if (HasPushSupport) {

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "form-check form-switch");
                builder.OpenElement(8, "input");
                builder.AddAttribute(9, "class", "form-check-input");
                builder.AddAttribute(10, "type", "checkbox");
                builder.AddAttribute(11, "id", "push-notifications");
                // Wired as a plain onchange rather than a binding, so the handler must set
                // _pushNotificationsEnabled itself before the switch reflects the change.
                builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPushNotificationsToggleChanged));
                builder.AddAttribute(13, "checked", _pushNotificationsEnabled);
                builder.CloseElement();
                builder.AddMarkupContent(14, "\n          <label class=\"form-check-label\" for=\"push-notifications\"></label>");
                builder.CloseElement();
                } else {
                builder.AddMarkupContent(15, "<span>Your browser/device does not support push notifications.</span>");
                }

                builder.CloseElement();
                builder.AddMarkupContent(16, "\n    ");
                builder.OpenComponent<AuthorizeView>(17);
                builder.AddComponentParameter(18, "Policy", "CanSyncCalendar");
                // AuthorizeView renders this fragment only for users who satisfy the
                // CanSyncCalendar policy; other users see no calendar row.
                builder.AddAttribute(19, "ChildContent", (RenderFragment<AuthenticationState>)(context => content =>
                {
                    content.OpenElement(20, "li");
                    content.AddAttribute(21, "class", "d-flex flex-column justify-content-start align-items-start");
                    content.OpenElement(22, "div");
                    content.AddAttribute(23, "class", "d-flex align-items-center justify-content-between w-100");
                    content.AddMarkupContent(24, "<div><header>Google Calendar</header></div>");
                    if (_calendars!.Any())
                    {
                        content.OpenElement(25, "div");
                        content.AddAttribute(26, "class", "d-flex align-items-center");
                        content.OpenElement(27, "select");
                        content.AddAttribute(28, "class", "form-control");
                        content.AddAttribute(29, "style", "max-width: 170px");
                        // The selector is locked while sync is on, so the user must turn sync off
                        // before choosing a different calendar.
                        content.AddAttribute(30, "disabled", _setting.SyncEnabled);
                        content.AddAttribute(31, "value", BindConverter.FormatValue(_setting.Id));
                        // The binder writes the chosen option's value into _setting.Id. The
                        // placeholder option has an empty value, so picking it clears Id and
                        // disables the sync switch.
                        content.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder<string>(this, value => _setting.Id = value, _setting.Id));
                        content.SetUpdatesAttributeName("value");
                        content.OpenElement(33, "option");
                        content.AddAttribute(34, "value");
                        content.AddContent(35, "Select Calendar...");
                        content.CloseElement();
                        foreach (var calendar in _calendars)
                        {
                            content.OpenElement(36, "option");
                            content.AddAttribute(37, "value", calendar.Id);
                            content.AddContent(38, calendar.Summary);
                            content.CloseElement();
                        }
                        content.CloseElement();
                        content.AddMarkupContent(39, "\n              ");
                        content.OpenElement(40, "div");
                        content.AddAttribute(41, "class", "form-check form-switch ms-1");
                        content.OpenElement(42, "input");
                        content.AddAttribute(43, "class", "form-check-input");
                        content.AddAttribute(44, "type", "checkbox");
                        content.AddAttribute(45, "id", "google-sync");
                        content.AddAttribute(46, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnGoogleSyncToggleChanged));
                        content.AddAttribute(47, "checked", _setting.SyncEnabled);
                        // The switch stays disabled until a calendar is selected, which keeps the
                        // enable handler from looking up an empty Id.
                        content.AddAttribute(48, "disabled", string.IsNullOrEmpty(_setting.Id));
                        content.CloseElement();
                        content.AddMarkupContent(49, "\n                <label class=\"form-check-label\" for=\"google-sync\"></label>");
                        content.CloseElement();
                        content.CloseElement();
                    }
                    else
                    {
                        content.OpenElement(50, "a");
                        content.AddAttribute(51, "class", "btn btn-primary");
                        content.AddAttribute(52, "href", _googleConnectUrl);
                        content.AddContent(53, "Connect");
                        content.CloseElement();
                    }
                    content.CloseElement();
                    // Shows the calendar name stored on the setting, which the enable handler
                    // copies from the selected calendar's Summary.
                    if (_setting.SyncEnabled)
                    {
                        content.OpenElement(54, "footer");
                        content.AddAttribute(55, "class", "mt-1");
                        content.AddContent(56, "FlyApp is syncing with your '");
                        content.AddContent(57, _setting.Name);
                        content.AddContent(58, "' Google Calendar.");
                        content.CloseElement();
                    }
                    content.CloseElement();
                }
                ));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        [Inject]
        private HttpClient HttpClient { get; set; } = default!;

        [Inject]
        private Services.WebPushService WebPushService { get; set; } = default!;

        private bool HasPushSupport { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // The null-forgiving use of _setting on the next line assumes this response is a JSON
            // object rather than null.
            _setting = await HttpClient.GetFromJsonAsync<CalendarSetting>("/api/calendar/setting");

            // A non-empty Id is taken to mean sync is active. For example, a stored Id of "abc"
            // marks sync as enabled, which locks the selector and shows the footer.
            if (!string.IsNullOrEmpty(_setting!.Id))
            {
                _setting.SyncEnabled = true;
            }

            _googleConnectUrl = await HttpClient.GetStringAsync("/api/calendar/auth/google");

            _calendars = await HttpClient.GetFromJsonAsync<List<Calendar>>("/api/calendar");

            // The assignment stores the support result for the render. Because && short-circuits,
            // push state and local storage are read only when push is supported, and the switch
            // starts checked only if all three checks are true.
            if ((HasPushSupport = await WebPushService.HasPushSupport()) && await WebPushService.HasPushEnabled() && await LocalStorage.GetItemAsync<bool>(Constants.LocalStorage.PushNotificationsEnabled))
            {
                _pushNotificationsEnabled = true;
            }
        }

        public async Task OnPushNotificationsToggleChanged(ChangeEventArgs args)
        {
            // The checkbox reports its new state as the event value; true means the user is
            // turning notifications on.
            if (Convert.ToBoolean(args.Value))
            {
                // Requests a subscription and registers it with the server before the page and the
                // stored flag record notifications as on.
                var subscription = await WebPushService.RequestSubscription();
                await WebPushService.SaveToServer(subscription);
                _pushNotificationsEnabled = true;
                await LocalStorage.SetItemAsync<bool>(Constants.LocalStorage.PushNotificationsEnabled, true);
            }
            else
            {
                // A subscription is also requested when turning notifications off, so the server
                // can be told which subscription to delete.
                var subscription = await WebPushService.RequestSubscription();
                await WebPushService.DeleteFromServer(subscription);
                _pushNotificationsEnabled = false;
                // The stored flag is read again on the next visit and is one of the three checks
                // that pre-check the switch.
                await LocalStorage.SetItemAsync<bool>(Constants.LocalStorage.PushNotificationsEnabled, false);
            }
            // Re-renders so the switch reflects the updated field after the awaited calls.
            StateHasChanged();
        }

        public async Task OnGoogleSyncToggleChanged(ChangeEventArgs args)
        {
            if (Convert.ToBoolean(args.Value))
            {
                // SyncEnabled is set before posting, so the saved setting records sync as on and
                // the selector locks on the next render.
                _setting!.SyncEnabled = true;
                // First throws if no calendar has the selected Id; the switch is disabled while Id
                // is empty, and Id comes from the rendered options.
                _setting.Name = _calendars!.First(c => c.Id == _setting.Id).Summary;
                // Posts the whole setting, including Id, Name and SyncEnabled.
                await HttpClient.PostAsJsonAsync("/api/calendar/setting", _setting);
            }
            else
            {
                // The local setting is cleared before the delete request, so the next render
                // unlocks the selector, disables the switch and hides the footer.
                _setting!.Id = String.Empty;
                _setting.Name = String.Empty;
                _setting.SyncEnabled = false;
                await HttpClient.DeleteAsync("/api/calendar/setting");
            }
            // Re-renders after the awaited request so the calendar row matches the changed
            // setting.
            StateHasChanged();
        }

        [Inject] Services.ToastService ToastService { get; set; } = default!;
        [Inject] CurrieTechnologies.Razor.Vibration.VibrationService VibrationService { get; set; } = default!;
        /// <summary>
        /// Holds the push notification flag across visits; it is written by the toggle handler and
        /// read during initialization.
        /// </summary>
        [Inject] Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; } = default!;
        [Inject] NavigationManager Navigation { get; set; } = default!;
        [Inject] Services.AppState AppState { get; set; } = default!;
        [Inject] Microsoft.AspNetCore.Components.WebAssembly.Hosting.IWebAssemblyHostEnvironment HostEnvironment { get; set; } = default!;
    }
}
