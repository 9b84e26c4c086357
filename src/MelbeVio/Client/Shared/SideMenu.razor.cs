/*
 * Builds the offcanvas side panel, and the content of that panel depends on whether the user is
 * signed in. Signed-out users see only a login link. Signed-in users see their avatar and name, a
 * list of links that each show only when the user meets a named policy, a dark-mode switch, and
 * profile, settings and logout buttons. The dark-mode choice is read from local storage at
 * start-up and passed to a JavaScript toggleDarkMode function, and each change is applied and
 * stored again. Navigation clicks call a JavaScript closeSideMenu function. Logging out first
 * removes the push subscription from the server and clears push-related storage.
 */
using System;
using System.Threading.Tasks;

using MelbeVio.Client.Components;
using MelbeVio.Client.Infrastructure;
using MelbeVio.Client.Services;

using Blazored.LocalStorage;

using CurrieTechnologies.Razor.Vibration;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;


namespace MelbeVio.Client.Shared
{
    public class SideMenu : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // AuthorizeView picks the NotAuthorized or Authorized fragment from the current
            // authentication state and re-renders when that state changes.
            builder.OpenComponent<AuthorizeView>(0);
            // The signed-out panel carries the same id, sidebarPanel, and offcanvas classes as the
            // signed-in one, so an element with that id exists in either state.
            builder.AddAttribute(1, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content => {
                content.AddMarkupContent(2, "<div class=\"offcanvas offcanvas-start\" tabindex=\"-1\" id=\"sidebarPanel\"><div class=\"offcanvas-body\"><div class=\"sidebar-buttons\"><a href=\"authentication/login\" class=\"button\"><ion-icon name=\"log-in-outline\"></ion-icon></a></div></div></div>");
            }));
            builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => content => {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "offcanvas offcanvas-start");
                content.AddAttribute(6, "tabindex", "-1");
                content.AddAttribute(7, "id", "sidebarPanel");
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "offcanvas-body");
                content.OpenElement(10, "div");
                content.AddAttribute(11, "class", "profileBox");
                content.OpenElement(12, "div");
                content.AddAttribute(13, "class", "image-wrapper");
                content.OpenComponent<Avatar>(14);
                // FindFirst returns null when the user has no image claim, and the ?. passes that
                // null on to Avatar's Url instead of throwing.
                content.AddComponentParameter(15, "Url", context.User.FindFirst("image")?.Value);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(16, "\n          ");
                content.OpenElement(17, "div");
                content.AddAttribute(18, "class", "in w-75");
                content.OpenElement(19, "strong");
                content.AddContent(20, context.User.GetFullName());
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(21, "\n          ");
                // In Bootstrap 5, data-bs-dismiss="offcanvas" closes the enclosing offcanvas, so
                // this button works without calling CloseSideMenu.
                content.AddMarkupContent(22, "<a href=\"#\" class=\"close-sidebar-button\" data-bs-dismiss=\"offcanvas\"><ion-icon name=\"close\"></ion-icon></a>");
                content.CloseElement();
                content.AddMarkupContent(23, "\n        \n        ");
                content.OpenElement(24, "ul");
                content.AddAttribute(25, "class", "listview flush transparent no-line image-listview mt-2");
                // Each menu entry has its own AuthorizeView with a Policy, so an entry is rendered
                // only when the user satisfies that policy. No NotAuthorized content is given, so
                // for other users the entry is simply left out.
                content.OpenComponent<AuthorizeView>(26);
                content.AddComponentParameter(27, "Policy", "CanViewDocuments");
                content.AddAttribute(28, "ChildContent", (RenderFragment<AuthenticationState>)(Auth => link => {
                    link.OpenElement(29, "li");
                    // NavLink sets its active class when the current URL matches href, and it
                    // forwards unmatched parameters such as onclick and class to the anchor it
                    // renders.
                    link.OpenComponent<NavLink>(30);
                    link.AddComponentParameter(31, "href", "documents");
                    // Closing the panel through JavaScript on click keeps the offcanvas from
                    // staying open over the page the router navigates to.
                    link.AddComponentParameter(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSideMenu));
                    link.AddComponentParameter(33, "class", "item");
                    link.AddAttribute(34, "ChildContent", (RenderFragment)(linkContent => {
                        linkContent.AddMarkupContent(35, "<div class=\"icon-box bg-primary\"><ion-icon name=\"archive\"></ion-icon></div>\n                ");
                        linkContent.AddMarkupContent(36, "<div class=\"in\"><div>\n                    Documents\n                  </div></div>");
                    }));
                    link.CloseComponent();
                    link.CloseElement();
                }));
                content.CloseComponent();
                content.AddMarkupContent(37, "\n          ");
                content.OpenComponent<AuthorizeView>(38);
                content.AddComponentParameter(39, "Policy", "CanManageUsers");
                content.AddAttribute(40, "ChildContent", (RenderFragment<AuthenticationState>)(Auth => link => {
                    link.OpenElement(41, "li");
                    link.OpenComponent<NavLink>(42);
                    link.AddComponentParameter(43, "href", "users");
                    link.AddComponentParameter(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSideMenu));
                    link.AddComponentParameter(45, "class", "item");
                    link.AddAttribute(46, "ChildContent", (RenderFragment)(linkContent => {
                        linkContent.AddMarkupContent(47, "<div class=\"icon-box bg-primary\"><ion-icon name=\"people-outline\"></ion-icon></div>\n                ");
                        linkContent.AddMarkupContent(48, "<div class=\"in\"><div>\n                    Users\n                  </div></div>");
                    }));
                    link.CloseComponent();
                    link.CloseElement();
                }));
                content.CloseComponent();
                content.AddMarkupContent(49, "\n          ");
                content.OpenComponent<AuthorizeView>(50);
                content.AddComponentParameter(51, "Policy", "CanViewHangfire");
                content.AddAttribute(52, "ChildContent", (RenderFragment<AuthenticationState>)(Auth => link => {
                    link.OpenElement(53, "li");
                    // A plain anchor with target _blank rather than a NavLink. Blazor's router
                    // does not intercept links that target another window, so hangfire opens as a
                    // full page in a new tab.
                    link.OpenElement(54, "a");
                    link.AddAttribute(55, "href", "hangfire");
                    link.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSideMenu));
                    link.AddAttribute(57, "target", "_blank");
                    link.AddAttribute(58, "class", "item");
                    link.AddMarkupContent(59, "<div class=\"icon-box bg-primary\"><ion-icon name=\"pie-chart-outline\"></ion-icon></div>\n                ");
                    link.AddMarkupContent(60, "<div class=\"in\"><div>\n                    Hangfire\n                  </div></div>");
                    link.CloseElement();
                    link.CloseElement();
                }));
                content.CloseComponent();
                content.AddMarkupContent(61, "\n          ");
                content.OpenComponent<AuthorizeView>(62);
                content.AddComponentParameter(63, "Policy", "CanViewAuditTrail");
                content.AddAttribute(64, "ChildContent", (RenderFragment<AuthenticationState>)(Auth => link => {
                    link.OpenElement(65, "li");
                    link.OpenElement(66, "a");
                    // Same as the hangfire entry: a new tab outside the client router, shown only
                    // to users who satisfy CanViewAuditTrail.
                    link.AddAttribute(67, "href", "audit");
                    link.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSideMenu));
                    link.AddAttribute(69, "target", "_blank");
                    link.AddAttribute(70, "class", "item");
                    link.AddMarkupContent(71, "<div class=\"icon-box bg-primary\"><ion-icon name=\"document-text-outline\"></ion-icon></div>\n                ");
                    link.AddMarkupContent(72, "<div class=\"in\"><div>\n                    Audit trail\n                  </div></div>");
                    link.CloseElement();
                    link.CloseElement();
                }));
                content.CloseComponent();
                content.AddMarkupContent(73, "\n          ");
                content.OpenElement(74, "li");
                content.OpenElement(75, "div");
                content.AddAttribute(76, "class", "item");
                // The moon icon is static markup; only the checkbox below changes anything.
                content.AddMarkupContent(77, "<div class=\"icon-box bg-primary\"><ion-icon name=\"moon-outline\" role=\"img\" class=\"md hydrated\" aria-label=\"moon outline\"></ion-icon></div>\n              ");
                content.OpenElement(78, "div");
                content.AddAttribute(79, "class", "in");
                content.AddMarkupContent(80, "<div>Dark Mode</div>\n                ");
                content.OpenElement(81, "div");
                content.AddAttribute(82, "class", "form-check form-switch");
                content.OpenElement(83, "input");
                content.AddAttribute(84, "class", "form-check-input dark-mode-switch");
                content.AddAttribute(85, "type", "checkbox");
                content.AddAttribute(86, "id", "darkmodesidebar");
                // For a checkbox, Blazor fills ChangeEventArgs.Value with a bool, which
                // ToggleDarkMode relies on.
                content.AddAttribute(87, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToggleDarkMode));
                // The checkbox is seeded from the stored preference loaded in OnInitializedAsync;
                // ToggleDarkMode keeps DarkMode in step with the user's changes.
                content.AddAttribute(88, "checked", DarkMode);
                content.CloseElement();
                content.AddMarkupContent(89, "\n                  <label class=\"form-check-label\" for=\"darkmodesidebar\"></label>");
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(90, "\n      \n      ");
                content.OpenElement(91, "div");
                content.AddAttribute(92, "class", "sidebar-buttons");
                content.OpenComponent<NavLink>(93);
                content.AddComponentParameter(94, "href", "profile");
                content.AddComponentParameter(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSideMenu));
                content.AddComponentParameter(96, "class", "button");
                content.AddAttribute(97, "ChildContent", (RenderFragment)(icon => {
                    icon.AddMarkupContent(98, "<ion-icon name=\"person-outline\"></ion-icon>");
                }));
                content.CloseComponent();
                content.AddMarkupContent(99, "\n        ");
                content.OpenComponent<NavLink>(100);
                content.AddComponentParameter(101, "href", "settings");
                content.AddComponentParameter(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSideMenu));
                content.AddComponentParameter(103, "class", "button");
                content.AddAttribute(104, "ChildContent", (RenderFragment)(icon => {
                    icon.AddMarkupContent(105, "<ion-icon name=\"settings-outline\"></ion-icon>");
                }));
                content.CloseComponent();
                content.AddMarkupContent(106, "\n        ");
                content.OpenElement(107, "a");
                // The anchor has no href, so a click only runs BeginLogOut and the browser does
                // not navigate on its own.
                content.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginLogOut));
                content.AddAttribute(109, "class", "button");
                content.AddMarkupContent(110, "<ion-icon name=\"log-out-outline\"></ion-icon>");
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        #region Paramters
        /// <summary>
        /// Used only by BeginLogOut, to check push support and to remove the current subscription
        /// from the server.
        /// </summary>
        [Inject]
        private WebPushService WebPushService { get; set; }
        #endregion

        #region Fields
        /// <summary>
        /// Starts false. Blazored's GetItemAsync gives default(bool) when the key is absent, so a
        /// user with no stored choice gets light mode.
        /// </summary>
        private bool DarkMode { get; set; }
        #endregion
        #region LifeCycle

        protected override async Task OnInitializedAsync()
        {
            // The first await yields, and Blazor renders once before it returns, so the checkbox
            // can briefly show unchecked and then update to the stored value when initialisation
            // completes.
            DarkMode = await LocalStorage.GetItemAsync<bool>(Constants.LocalStorage.DarkMode);
            // Applied at start-up too, so the page theme matches the stored value before the user
            // touches the switch.
            await JSRuntime.InvokeVoidAsync("toggleDarkMode", DarkMode);
        }

        #endregion
        #region Events

        /// <summary>
        /// Every cleanup step is awaited before NavigateToLogout, so all of it runs while the user
        /// is still signed in and this component is still active.
        /// </summary>
        private async Task BeginLogOut()
        {
            // delete subscription from server
            if (await WebPushService.HasPushSupport())
            {
                // The browser's current subscription is fetched so that DeleteFromServer receives
                // that exact object.
                var currentSubscription = await WebPushService.RequestSubscription();
                await WebPushService.DeleteFromServer(currentSubscription);
            }
            // remove local storage values
            await LocalStorage.RemoveItemAsync(Constants.LocalStorage.PushNotificationsEnabled);
            await LocalStorage.RemoveItemAsync(Constants.LocalStorage.PushNotificationsApproval);
            await LocalStorage.RemoveItemAsync(Constants.LocalStorage.PushNotificationCount);

            // NavigateToLogout, from the WebAssembly authentication library, navigates to the
            // logout path with the request state that the authentication view requires to carry
            // out the sign-out.
            Navigation.NavigateToLogout("authentication/logout");
        }

        /// <summary>
        /// Shared handler for every NavLink, anchor and button in the panel except logout.
        /// </summary>
        private async Task CloseSideMenu()
        {
            await JSRuntime.InvokeVoidAsync("closeSideMenu");
        }
        private async Task ToggleDarkMode(ChangeEventArgs args)
        {
            // The cast assumes a bool, which is what a checkbox onchange delivers.
            DarkMode = (bool)args.Value;
            // Applied before the storage write, so the theme changes at once, and
            // OnInitializedAsync reads the stored value back on the next load.
            await JSRuntime.InvokeVoidAsync("toggleDarkMode", DarkMode);
            await LocalStorage.SetItemAsync<bool>(Constants.LocalStorage.DarkMode, DarkMode);
        }

        #endregion
        #region Services

        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        [Inject]
        private AppState AppState { get; set; }
        [Inject]
        private ToastService ToastService { get; set; }

        [Inject]
        private VibrationService VibrationService { get; set; }
        [Inject]
        private ILocalStorageService LocalStorage { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private IWebAssemblyHostEnvironment HostEnvironment { get; set; }
        #endregion
    }
}
