/*
 * Renders a single fixed BETA ribbon as static markup; it takes no parameters and holds no state,
 * so its output never changes between renders.
 */
using MelbeVio.Client.Services;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace MelbeVio.Client.Components;

public class BetaBanner : ComponentBase
{
    [Inject] private ToastService ToastService { get; set; }
    [Inject] private VibrationService VibrationService { get; set; }
    [Inject] private ILocalStorageService LocalStorage { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private AppState AppState { get; set; }
    [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The whole banner is one markup block at sequence 0, so the renderer handles it as a
        // single unit; the extra attribute matches the component's scoped styles.
        builder.AddMarkupContent(0, "<div class=\"cr cr-bottom cr-right cr-sticky cr-green\" b-gzzdomqibr>BETA</div>");
    }
}
