/*
 * Renders a spinner over a semi-transparent grey layer that covers the whole viewport. The markup
 * includes its own style block, so the component needs no outside CSS for the overlay. It takes no
 * parameters and holds no state: while it is rendered the page beneath is dimmed, and removing it
 * restores the page.
 */
using MelbeVio.Client.Services;

using Blazored.LocalStorage;

using CurrieTechnologies.Razor.Vibration;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;

namespace MelbeVio.Client.Shared
{
    public class SpinnerWithOverlay : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both layers are fixed at z-index 500. With equal z-index, the spinner container,
            // which comes later in the document, paints above the grey cover. top and left of 50%
            // put the container's top-left corner at the centre of the viewport.
            builder.AddMarkupContent(0, "<style>\n    .spinner-container {\n        display: flex;\n        flex-direction: column;\n        position: fixed;\n        z-index: 500;\n        top: 50%;\n        left: 50%;\n    }\n\n    .greyout {\n        position: fixed;\n        width: 100%;\n        min-height: 100%;\n        left: 0;\n        top: 0;\n        z-index: 500;\n    }\n\n        .greyout > .cover {\n            background: rgba(150, 150, 150, 0.5);\n            position: fixed;\n            width: 100%;\n            height: 100%;\n            z-index: 500;\n        }\n</style>\n\n");
            // The fixed cover spans the full viewport at rgba alpha 0.5, and it sits above the
            // page, so it catches clicks meant for the content underneath.
            builder.AddMarkupContent(1, "<div class=\"greyout\"><div class=\"cover\"></div></div>\n\n");
            builder.AddMarkupContent(2, "<div class=\"spinner-container\"><div class=\"spinner d-flex align-items-center justify-content-center\"><div class=\"spinner-border text-success\" role=\"status\"><span class=\"sr-only\"></span></div></div></div>");
        }

        #region Services

        [Inject]
        private ToastService ToastService { get; set; }

        [Inject]
        private VibrationService VibrationService { get; set; }
        [Inject]
        private ILocalStorageService LocalStorage { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private AppState AppState { get; set; }

        [Inject]
        private IWebAssemblyHostEnvironment HostEnvironment { get; set; }
        #endregion
    }
}
