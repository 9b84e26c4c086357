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
    /// <summary>
    /// Off-canvas side menu. Signed-out users see only a login button; signed-in users get their
    /// profile box, policy-gated links, a dark-mode switch and profile, settings and logout
    /// buttons.
    /// </summary>
    public class SideMenu : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // AuthorizeView picks NotAuthorized or Authorized content from the current
            // authentication state and re-renders when that state changes.
            __builder.OpenComponent<AuthorizeView>(0);
            __builder.AddAttribute(1, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<AuthenticationState>)((AuthenticationState context) => (RenderTreeBuilder __builder2) => {
                __builder2.AddMarkupContent(2, "<div class=\"offcanvas offcanvas-start\" tabindex=\"-1\" id=\"sidebarPanel\"><div class=\"offcanvas-body\"><div class=\"sidebar-buttons\"><a href=\"authentication/login\" class=\"button\"><ion-icon name=\"log-in-outline\"></ion-icon></a></div></div></div>");
            }));
            __builder.AddAttribute(3, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<AuthenticationState>)((AuthenticationState context) => (RenderTreeBuilder __builder2) => {
                __builder2.OpenElement(4, "div");
                __builder2.AddAttribute(5, "class", "offcanvas offcanvas-start");
                __builder2.AddAttribute(6, "tabindex", "-1");
                __builder2.AddAttribute(7, "id", "sidebarPanel");
                __builder2.OpenElement(8, "div");
                __builder2.AddAttribute(9, "class", "offcanvas-body");
                __builder2.OpenElement(10, "div");
                __builder2.AddAttribute(11, "class", "profileBox");
                __builder2.OpenElement(12, "div");
                __builder2.AddAttribute(13, "class", "image-wrapper");
                __builder2.OpenComponent<Avatar>(14);
                // The avatar URL comes from the "image" claim; when the claim is absent null is
                // passed and Avatar handles the empty case.
                __builder2.AddComponentParameter(15, "Url", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(context.User.FindFirst("image")?.Value));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(16, "\n          ");
                __builder2.OpenElement(17, "div");
                __builder2.AddAttribute(18, "class", "in w-75");
                __builder2.OpenElement(19, "strong");
                __builder2.AddContent(20, context.User.GetFullName());
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(21, "\n          ");
                __builder2.AddMarkupContent(22, "<a href=\"#\" class=\"close-sidebar-button\" data-bs-dismiss=\"offcanvas\"><ion-icon name=\"close\"></ion-icon></a>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(23, "\n        \n        ");
                __builder2.OpenElement(24, "ul");
                __builder2.AddAttribute(25, "class", "listview flush transparent no-line image-listview mt-2");
                // Each link sits in its own AuthorizeView with a named policy, so a user sees only
                // the entries whose policy they satisfy; an item with no matching policy is simply
                // not rendered.
                __builder2.OpenComponent<AuthorizeView>(26);
                __builder2.AddComponentParameter(27, "Policy", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("CanViewDocuments"));
                __builder2.AddAttribute(28, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<AuthenticationState>)((AuthenticationState Auth) => (RenderTreeBuilder __builder3) => {
                    __builder3.OpenElement(29, "li");
                    __builder3.OpenComponent<NavLink>(30);
                    __builder3.AddComponentParameter(31, "href", "documents");
                    // Closing the menu on click keeps the off-canvas panel from staying open over
                    // the page after client-side navigation.
                    __builder3.AddComponentParameter(32, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseSideMenu));
                    __builder3.AddComponentParameter(33, "class", "item");
                    __builder3.AddAttribute(34, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) => {
                        __builder4.AddMarkupContent(35, "<div class=\"icon-box bg-primary\"><ion-icon name=\"archive\"></ion-icon></div>\n                ");
                        __builder4.AddMarkupContent(36, "<div class=\"in\"><div>\n                    Documents\n                  </div></div>");
                    }));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(37, "\n          ");
                __builder2.OpenComponent<AuthorizeView>(38);
                __builder2.AddComponentParameter(39, "Policy", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("CanManageUsers"));
                __builder2.AddAttribute(40, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<AuthenticationState>)((AuthenticationState Auth) => (RenderTreeBuilder __builder3) => {
                    __builder3.OpenElement(41, "li");
                    __builder3.OpenComponent<NavLink>(42);
                    __builder3.AddComponentParameter(43, "href", "users");
                    __builder3.AddComponentParameter(44, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseSideMenu));
                    __builder3.AddComponentParameter(45, "class", "item");
                    __builder3.AddAttribute(46, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) => {
                        __builder4.AddMarkupContent(47, "<div class=\"icon-box bg-primary\"><ion-icon name=\"people-outline\"></ion-icon></div>\n                ");
                        __builder4.AddMarkupContent(48, "<div class=\"in\"><div>\n                    Users\n                  </div></div>");
                    }));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(49, "\n          ");
                __builder2.OpenComponent<AuthorizeView>(50);
                __builder2.AddComponentParameter(51, "Policy", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("CanViewHangfire"));
                // Plain anchors with target _blank are used here instead of NavLink, so these
                // pages open in a new browser tab outside the Blazor router.
                __builder2.AddAttribute(52, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<AuthenticationState>)((AuthenticationState Auth) => (RenderTreeBuilder __builder3) => {
                    __builder3.OpenElement(53, "li");
                    __builder3.OpenElement(54, "a");
                    __builder3.AddAttribute(55, "href", "hangfire");
                    __builder3.AddAttribute(56, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseSideMenu));
                    __builder3.AddAttribute(57, "target", "_blank");
                    __builder3.AddAttribute(58, "class", "item");
                    __builder3.AddMarkupContent(59, "<div class=\"icon-box bg-primary\"><ion-icon name=\"pie-chart-outline\"></ion-icon></div>\n                ");
                    __builder3.AddMarkupContent(60, "<div class=\"in\"><div>\n                    Hangfire\n                  </div></div>");
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(61, "\n          ");
                __builder2.OpenComponent<AuthorizeView>(62);
                __builder2.AddComponentParameter(63, "Policy", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("CanViewAuditTrail"));
                __builder2.AddAttribute(64, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<AuthenticationState>)((AuthenticationState Auth) => (RenderTreeBuilder __builder3) => {
                    __builder3.OpenElement(65, "li");
                    __builder3.OpenElement(66, "a");
                    __builder3.AddAttribute(67, "href", "audit");
                    __builder3.AddAttribute(68, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseSideMenu));
                    __builder3.AddAttribute(69, "target", "_blank");
                    __builder3.AddAttribute(70, "class", "item");
                    __builder3.AddMarkupContent(71, "<div class=\"icon-box bg-primary\"><ion-icon name=\"document-text-outline\"></ion-icon></div>\n                ");
                    __builder3.AddMarkupContent(72, "<div class=\"in\"><div>\n                    Audit trail\n                  </div></div>");
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(73, "\n          ");
                __builder2.OpenElement(74, "li");
                __builder2.OpenElement(75, "div");
                __builder2.AddAttribute(76, "class", "item");
                __builder2.AddMarkupContent(77, "<div class=\"icon-box bg-primary\"><ion-icon name=\"moon-outline\" role=\"img\" class=\"md hydrated\" aria-label=\"moon outline\"></ion-icon></div>\n              ");
                __builder2.OpenElement(78, "div");
                __builder2.AddAttribute(79, "class", "in");
                __builder2.AddMarkupContent(80, "<div>Dark Mode</div>\n                ");
                __builder2.OpenElement(81, "div");
                __builder2.AddAttribute(82, "class", "form-check form-switch");
                __builder2.OpenElement(83, "input");
                __builder2.AddAttribute(84, "class", "form-check-input dark-mode-switch");
                __builder2.AddAttribute(85, "type", "checkbox");
                __builder2.AddAttribute(86, "id", "darkmodesidebar");
                __builder2.AddAttribute(87, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, ToggleDarkMode));
                // The checkbox is seeded from the stored preference loaded in OnInitializedAsync;
                // ToggleDarkMode keeps Darkmode in step with the user's changes.
                __builder2.AddAttribute(88, "checked", Darkmode);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(89, "\n                  <label class=\"form-check-label\" for=\"darkmodesidebar\"></label>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(90, "\n      \n      ");
                __builder2.OpenElement(91, "div");
                __builder2.AddAttribute(92, "class", "sidebar-buttons");
                __builder2.OpenComponent<NavLink>(93);
                __builder2.AddComponentParameter(94, "href", "profile");
                __builder2.AddComponentParameter(95, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseSideMenu));
                __builder2.AddComponentParameter(96, "class", "button");
                __builder2.AddAttribute(97, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) => {
                    __builder3.AddMarkupContent(98, "<ion-icon name=\"person-outline\"></ion-icon>");
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(99, "\n        ");
                __builder2.OpenComponent<NavLink>(100);
                __builder2.AddComponentParameter(101, "href", "settings");
                __builder2.AddComponentParameter(102, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseSideMenu));
                __builder2.AddComponentParameter(103, "class", "button");
                __builder2.AddAttribute(104, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) => {
                    __builder3.AddMarkupContent(105, "<ion-icon name=\"settings-outline\"></ion-icon>");
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(106, "\n        ");
                __builder2.OpenElement(107, "a");
                // Logout is a plain anchor with a handler rather than a link, so push cleanup can
                // finish before NavigateToLogout leaves the page.
                __builder2.AddAttribute(108, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, BeginLogOut));
                __builder2.AddAttribute(109, "class", "button");
                __builder2.AddMarkupContent(110, "<ion-icon name=\"log-out-outline\"></ion-icon>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }

        #region Paramters
        [Inject]
        private WebPushService WebPushService { get; set; }
        #endregion

        #region Fields
        private bool Darkmode { get; set; }
        #endregion
        #region LifeCycle

        /// <summary>
        /// Reads the saved preference and applies it to the page on first render of the menu. A
        /// missing "DarkMode" key reads as false, so new users start in light mode.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            bool darkMode = await LocalStorage.GetItemAsync<bool>("DarkMode");
            Darkmode = darkMode;
            // The page theme is set through JavaScript, so it must be reapplied on load; the
            // checkbox state alone does not change the page.
            await JSRuntime.InvokeVoidAsync("toggleDarkMode", Darkmode);
        }

        #endregion
        #region Events

        /// <summary>
        /// Order matters: the server-side push subscription is removed while the user is still
        /// signed in, then the local push flags are cleared, and only then is the sign-out started.
        /// </summary>
        private async Task BeginLogOut()
        {
            // delete subscription from server
            if (await WebPushService.HasPushSupport())
            {
                // The current subscription is obtained first because the server needs it to know
                // which subscription to delete.
                var currentSubscription = await WebPushService.RequestSubscription();
                await WebPushService.DeleteFromServer(currentSubscription);
            }
            // remove local storage values
            await LocalStorage.RemoveItemAsync("PushNotificationsEnabled");
            await LocalStorage.RemoveItemAsync("PushNotificationsApproval");
            await LocalStorage.RemoveItemAsync("PushNotificationCount");

            // NavigateToLogout marks the navigation as a logout so the authentication page accepts
            // it; it must come last because it leaves the current page.
            Navigation.NavigateToLogout("authentication/logout");
        }

        /// <summary>
        /// Calls the page's "closeSideMenu" script so links that stay in the app also dismiss the
        /// off-canvas panel.
        /// </summary>
        private async Task CloseSideMenu()
        {
            await JSRuntime.InvokeVoidAsync("closeSideMenu");
        }
        /// <summary>
        /// Applies the new theme right away and then saves it, so the choice survives reloads via
        /// the "DarkMode" key read at start-up.
        /// </summary>
        private async Task ToggleDarkMode(ChangeEventArgs args)
        {
            // The checkbox change event delivers a bool value; the cast depends on this handler
            // only being bound to that checkbox.
            Darkmode = (bool)args.Value;
            await JSRuntime.InvokeVoidAsync("toggleDarkMode", Darkmode);
            await LocalStorage.SetItemAsync<bool>("DarkMode", Darkmode);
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
        private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private IWebAssemblyHostEnvironment HostEnvironment { get; set; }
        #endregion
    }
}
