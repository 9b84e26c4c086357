/*
 * Renders a centred Bootstrap spinner-border as fixed markup, with no parameters or state.
 * RightNavigationButton and RightNavigationDropdownItem show it in place of their clickable div
 * while their action runs.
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
    public class Spinner : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The span inside the element with role="status" is empty, so the spinner carries no
            // text.
            builder.AddMarkupContent(0, "<div class=\"spinner d-flex align-items-center justify-content-center\"><div class=\"spinner-border text-success\" role=\"status\"><span class=\"sr-only\"></span></div></div>");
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
