/*
 * Renders the bottom navigation bar as a row of NavLink items, each with an icon and a label. Home
 * and Day are always shown. Logbook, Availability and Map are each wrapped in an AuthorizeView
 * bound to a named policy, so they appear only when that policy succeeds for the current user.
 * RenderAuthorizedMenuItem wraps RenderMenuItem. Every item is rendered inside its own region, so
 * both helpers can reuse the same low sequence numbers on every call without clashing.
 */
using MelbeVio.Client.Services;

using Blazored.LocalStorage;

using CurrieTechnologies.Razor.Vibration;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;

namespace MelbeVio.Client.Shared;

public partial class BottomMenu : ComponentBase
{
    [Inject]
    public WebPushService WebPushService { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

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
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "appBottomMenu");

        builder.OpenRegion(2);
        // Home uses NavLinkMatch.All, so it is highlighted only on the exact base address. The
        // other items use Prefix, so an address such as day/3 still highlights Day.
        RenderMenuItem(builder, "", "home-outline", "Home", NavLinkMatch.All);
        builder.CloseRegion();

        builder.OpenRegion(3);
        RenderMenuItem(builder, "day", "calendar-number-outline", "Day", NavLinkMatch.Prefix);
        builder.CloseRegion();

        // The sequence arguments 4 to 6 follow the regions at 2 and 3, giving each authorized item
        // a fixed and distinct region position.
        RenderAuthorizedMenuItem(builder, 4, "CanViewLogbook", "logbook", "reader-outline", "Logbook");
        RenderAuthorizedMenuItem(builder, 5, "CanViewAvailability", "availability", "calendar-outline", "Availability");
        RenderAuthorizedMenuItem(builder, 6, "IsAlphaUser", "map", "map-outline", "Map");

        builder.CloseElement();
    }

    /// <summary>
    /// AuthorizeView gets no NotAuthorized content. When the policy fails, nothing is rendered for
    /// the item and the bar simply has fewer entries.
    /// </summary>
    private static void RenderAuthorizedMenuItem(RenderTreeBuilder builder, int sequence, string policy, string href, string icon, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AuthorizeView>(0);
        builder.AddComponentParameter(1, nameof(AuthorizeView.Policy), policy);
        builder.AddComponentParameter(2, nameof(AuthorizeView.ChildContent), (RenderFragment<AuthenticationState>)(context => content =>
            RenderMenuItem(content, href, icon, label, NavLinkMatch.Prefix)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void RenderMenuItem(RenderTreeBuilder builder, string href, string icon, string label, NavLinkMatch match)
    {
        builder.OpenComponent<NavLink>(0);
        // class and href are not NavLink parameters. NavLink passes such extra attributes on to
        // the anchor it renders, and it compares href with the current address to decide whether
        // to add its active class.
        builder.AddComponentParameter(1, "class", "item");
        builder.AddComponentParameter(2, "href", href);
        builder.AddComponentParameter(3, nameof(NavLink.Match), match);
        builder.AddComponentParameter(4, nameof(NavLink.ChildContent), (RenderFragment)(content =>
            content.AddMarkupContent(0, "<div class=\"col\"><ion-icon name=\"" + icon + "\"></ion-icon><strong>" + label + "</strong></div>")));
        builder.CloseComponent();
    }
}
