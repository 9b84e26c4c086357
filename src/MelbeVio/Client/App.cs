/*
 * Builds the client's root routing tree in code. The router searches the client assembly for
 * routable components. A matched route is rendered through an authorization-aware route view whose
 * default layout is EmptyLayout. An unmatched address gets a page title and a 404 panel inside
 * MainLayout. When authorization for a route fails, anonymous users get the login redirect
 * component and signed-in users get a plain refusal message.
 */
using MelbeVio.Client.Services;
using MelbeVio.Client.Shared;

using Blazored.LocalStorage;

using CurrieTechnologies.Razor.Vibration;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace MelbeVio.Client
{
    public class App : ComponentBase
    {
        [Inject]
        private ToastService ToastService { get; set; } = default!;

        [Inject]
        private VibrationService VibrationService { get; set; } = default!;

        [Inject]
        private ILocalStorageService LocalStorage { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        [Inject]
        private AppState AppState { get; set; } = default!;

        [Inject]
        private IWebAssemblyHostEnvironment HostEnvironment { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers start again at 0 inside each render fragment because each lambda
            // writes to its own builder. They must stay fixed for each source position so the
            // renderer's diff can match frames from one render to the next.
            builder.OpenComponent<Router>(0);
            builder.AddComponentParameter(1, nameof(Router.AppAssembly), typeof(Program).Assembly);
            // Found receives the matched RouteData and passes it to AuthorizeRouteView, which
            // checks the page's authorization requirements before rendering it.
            builder.AddComponentParameter(2, nameof(Router.Found), (RenderFragment<RouteData>)(routeData => found =>
            {
                found.OpenComponent<AuthorizeRouteView>(0);
                found.AddComponentParameter(1, nameof(AuthorizeRouteView.RouteData), routeData);
                found.AddComponentParameter(2, nameof(AuthorizeRouteView.DefaultLayout), typeof(EmptyLayout));
                found.AddComponentParameter(3, nameof(AuthorizeRouteView.NotAuthorized), (RenderFragment<AuthenticationState>)(context => notAuthorized =>
                {
                    // The two branches use different sequence numbers (0 for the redirect, 1 for
                    // the message). Switching between them therefore replaces the frame instead of
                    // patching it.
                    if (!context.User.Identity.IsAuthenticated)
                    {
                        notAuthorized.OpenComponent<RedirectToLogin>(0);
                        notAuthorized.CloseComponent();
                    }
                    else
                    {
                        notAuthorized.AddMarkupContent(1, "<p>You are not authorized to access this resource.</p>");
                    }
                }));
                found.CloseComponent();
            }));
            builder.AddComponentParameter(3, nameof(Router.NotFound), (RenderFragment)(notFound =>
            {
                notFound.OpenComponent<PageTitle>(0);
                notFound.AddComponentParameter(1, nameof(PageTitle.ChildContent), (RenderFragment)(title => title.AddContent(0, "Not found")));
                notFound.CloseComponent();

                // Numbering goes on at 2 after the PageTitle block, so the layout frames never
                // share a sequence number with the title frames in this fragment.
                notFound.OpenComponent<LayoutView>(2);
                notFound.AddComponentParameter(3, nameof(LayoutView.Layout), typeof(MainLayout));
                notFound.AddComponentParameter(4, nameof(LayoutView.ChildContent), (RenderFragment)(content =>
                    content.AddMarkupContent(0,
                        "<div class=\"d-flex align-items-center justify-content-center\" style=\"position:absolute; width: 100%; height: 100%; left: 0; top: 0; border-radius: 10px;\">" +
                        "<div class=\"d-flex flex-column align-items-center\">" +
                        "<img src=\"/images/404-seite.png\" style=\"width: 50%\">" +
                        "<h1>404 Not Found</h1>" +
                        "<p>Sorry, there's nothing at this address.</p>" +
                        "</div></div>")));
                notFound.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
