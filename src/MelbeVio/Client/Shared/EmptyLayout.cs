/*
 * Provides the minimal layout that App uses as the default for matched routes. It nests a page
 * wrapper, an empty-page container and an appCapsule element. Inside these it renders a centred
 * section holding a Spinner, above a second centred section holding the routed page body.
 */
using MelbeVio.Client.Services;

using Blazored.LocalStorage;

using CurrieTechnologies.Razor.Vibration;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace MelbeVio.Client.Shared;

public class EmptyLayout : LayoutComponentBase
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
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "empty-page");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "id", "appCapsule");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "section text-center mb-4");
        // The Spinner is rendered unconditionally, so it stays above the page content whatever the
        // body shows.
        builder.OpenComponent<Spinner>(8);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "section text-center");
        // Body is the routed page's content, supplied through LayoutComponentBase.
        builder.AddContent(11, Body);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
