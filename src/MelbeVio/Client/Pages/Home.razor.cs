/*
 * Renders the signed-in user's home page: a greeting with the user's first name, then sections
 * built from child components, then a footer. The first name is the only state the page keeps. It
 * starts null, and OnInitializedAsync fills it from the cascading authentication state, after
 * which the component renders again. Statistics and the registration-requests list appear only for
 * users in the Pilot role, and the tomorrow's-pilots panel only for Desk or Admin users. The slot
 * list for today and the open tasks are placed with no role check.
 */
using System.Transactions;
using MelbeVio.Client.Components;
using MelbeVio.Client.Services;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace MelbeVio.Client.Pages
{
    /// <summary>
    /// Served at the site root. The Authorize attribute requires an authenticated user, and
    /// MainLayout wraps the content.
    /// </summary>
    [Route("/")]
    [Layout(typeof(Shared.MainLayout))]
    [Authorize]
    public class Home : ComponentBase
    {
        /// <summary>
        /// Supplied by an ancestor that cascades the authentication state. It is awaited once, in
        /// OnInitializedAsync, to obtain the first name.
        /// </summary>
        [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
        [Inject] AppState AppState { get; set; }

        [Inject] AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject] ToastService ToastService { get; set; }
        [Inject] VibrationService VibrationService { get; set; }
        [Inject] ILocalStorageService LocalStorage { get; set; }
        [Inject] NavigationManager Navigation { get; set; }
        [Inject] IWebAssemblyHostEnvironment HostEnvironment { get; set; }
        /// <summary>
        /// Null until OnInitializedAsync finishes. AddContent renders nothing for null, so the
        /// heading reads just "Hi " until then.
        /// </summary>
        private string firstName;

        /// <summary>
        /// Sequence numbers are fixed per source position so the diff can match frames between
        /// renders. Each bare b- attribute ties the element to the component's scoped stylesheet
        /// rules.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "header-large-title mb-2");
            builder.AddAttribute(2, "b-me9e9pfw50");
            builder.OpenElement(3, "h1");
            builder.AddAttribute(4, "class", "title");
            builder.AddAttribute(5, "b-me9e9pfw50");
            builder.AddContent(6, "Hi ");
            builder.AddContent(7, firstName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(8, "\n\n");

            // AuthorizeView renders its child content only when the current user holds the Pilot
            // role. The context argument is the resolved authentication state.
            builder.OpenComponent<AuthorizeView>(9);
            builder.AddComponentParameter(10, "Roles", "Pilot");
            builder.AddAttribute(11, "ChildContent", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(12, "div");
                content.AddAttribute(13, "class", "section full mt-2");
                content.AddAttribute(14, "b-me9e9pfw50");
                content.AddMarkupContent(15, "<div class=\"section-title\" b-me9e9pfw50>Your statistics</div>\n    ");
                content.OpenComponent<Statistics>(16);
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\n\n");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "section full mt-2");
            builder.AddAttribute(20, "b-me9e9pfw50");
            builder.OpenComponent<SlotList>(21);
            // DateTime.Today is evaluated on every render, so a render after midnight passes the
            // new day to the slot list.
            builder.AddComponentParameter(22, "Date", (DateTime?)DateTime.Today);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n\n");

            builder.OpenComponent<AuthorizeView>(24);
            builder.AddComponentParameter(25, "Roles", "Pilot");
            builder.AddAttribute(26, "ChildContent", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(27, "div");
                content.AddAttribute(28, "class", "section full mt-2");
                content.AddAttribute(29, "b-me9e9pfw50");
                content.AddMarkupContent(30, "<div class=\"section-title\" b-me9e9pfw50>My requests</div>\n    ");
                content.OpenComponent<MelbeVio.Client.Components.SlotRegistrationRequests>(31);
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(32, "\n\n");

            builder.OpenComponent<OpenTasks>(33);
            builder.CloseComponent();
            builder.AddMarkupContent(34, "\n\n");

            builder.OpenComponent<AuthorizeView>(35);
            // The comma-separated Roles value admits a user who is in either Desk or Admin.
            builder.AddComponentParameter(36, "Roles", "Desk,Admin");
            builder.AddAttribute(37, "ChildContent", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<TomorrowsPilots>(38);
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(39, "\n\n\n");

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "appFooter mt-2");
            builder.AddAttribute(42, "b-me9e9pfw50");
            builder.AddMarkupContent(43, "<img src=\"images/tenants/melbevio.png\" alt=\"icon\" class=\"footer-logo mb-2\" style=\"height: 45px;\" b-me9e9pfw50>\n  ");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "footer-title");
            builder.AddAttribute(46, "b-me9e9pfw50");
            builder.AddMarkupContent(47, "\n    Copyright &copy; ");
            builder.AddMarkupContent(48, "<a href=\"https://northwindstudio.example\" b-me9e9pfw50>Northwind Studio by Jane Doe</a> ");
            // The year comes from the local clock each time the page renders.
            builder.AddContent(49, DateTime.Now.Year);
            builder.AddMarkupContent(50, "\n    <br b-me9e9pfw50>All Rights Reserved\n  ");
            builder.CloseElement();
            builder.AddMarkupContent(51, "\n  ");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "mt-2");
            builder.AddAttribute(54, "b-me9e9pfw50");
            builder.OpenComponent<BuyMeACoffee>(55);
            builder.AddComponentParameter(56, "Height", 30);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Awaiting here lets the first render happen with firstName still null. ComponentBase
            // renders again once this task completes, and that render shows the name.
            this.firstName = await AuthenticationStateTask.GetFirstName();
        }
    }
}
