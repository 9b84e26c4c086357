/*
 * Renders a round avatar image at a configurable pixel width, and falls back to a default image
 * path when no URL is given. When child content is supplied, the image is dimmed to 40% opacity
 * and the content is laid over it in a div whose font size is half the avatar width.
 * OnParametersSet runs after parameters arrive and before the render that follows, so the fallback
 * URL is in place before BuildRenderTree reads Url.
 */
using MelbeVio.Client.Services;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace MelbeVio.Client.Components;

public class Avatar : ComponentBase
{
    /// <summary>
    /// Pixel width of the image; the overlay font size is derived from it by integer halving.
    /// </summary>
    [Parameter]
    public int Size { get; set; } = 40;

    [Parameter]
    public string Url { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Inject] private ToastService ToastService { get; set; }
    [Inject] private VibrationService VibrationService { get; set; }
    [Inject] private ILocalStorageService LocalStorage { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private AppState AppState { get; set; }
    [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "icon-container");
        builder.AddAttribute(2, "b-d8u85e40t7");
        // The two branches use different sequence numbers, so when the parent switches between the
        // plain and overlaid forms the renderer replaces the elements instead of patching
        // attributes across them.
        if (ChildContent == null)
        {
            builder.OpenElement(3, "img");
            builder.AddAttribute(4, "src", Url);
            builder.AddAttribute(5, "alt", "icon");
            builder.AddAttribute(6, "class", "rounded-circle");
            builder.AddAttribute(7, "style", $"width: {Size}px");
            builder.AddAttribute(8, "b-d8u85e40t7");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(9, "img");
            builder.AddAttribute(10, "src", Url);
            builder.AddAttribute(11, "alt", "icon");
            builder.AddAttribute(12, "class", "rounded-circle");
            builder.AddAttribute(13, "style", $"width: {Size}px; opacity: 0.4");
            builder.AddAttribute(14, "b-d8u85e40t7");
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n    ");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "icon-overlay");
            // Integer division: Size 40 gives a font size of 20px, and Size 41 also gives 20px.
            builder.AddAttribute(18, "style", $"font-size: {Size / 2}px");
            builder.AddAttribute(19, "b-d8u85e40t7");
            builder.AddContent(20, ChildContent);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        // Url is overwritten in place, so a null or empty value from the parent is replaced with
        // the default each time parameters are set.
        if(string.IsNullOrEmpty(Url)) Url = "/images/default_avatar.png";
    }
}
