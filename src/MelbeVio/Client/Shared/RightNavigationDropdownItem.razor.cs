/*
 * Renders one dropdown entry: a div with class dropdown-item that holds an ion-icon (Icon,
 * IconColor) followed by the Text label. A click runs the caller's OnClickFunction. While that
 * task is awaited, IsExecuting replaces the entry with a Spinner, so it cannot be triggered twice.
 * The flag is reset in a finally block once the task completes or fails.
 */
using System;
using System.Threading.Tasks;

using MelbeVio.Client.Components;
using MelbeVio.Client.Services;

using CurrieTechnologies.Razor.Vibration;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;

namespace MelbeVio.Client.Shared
{
    public class RightNavigationDropdownItem : ComponentBase
    {
        /// <summary>
        /// Spinner and entry use distinct sequence numbers, so toggling IsExecuting swaps whole
        /// subtrees instead of patching one into the other.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsExecuting)
            {
                builder.OpenComponent<Spinner>(0);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(1, "div");
                // With this component as the callback receiver, Blazor re-renders it after OnClick
                // finishes.
                builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => {
                  await OnClick();
                }));
                builder.AddAttribute(3, "class", "dropdown-item");
                builder.OpenElement(4, "ion-icon");
                builder.AddAttribute(5, "class", IconColor);
                builder.AddAttribute(6, "name", Icon);
                builder.CloseElement();
                // The whitespace markup keeps a gap between the icon and the label text.
                builder.AddMarkupContent(7, "\n        ");
                // AddContent writes Text as encoded text rather than markup, and a null Text
                // renders nothing.
                builder.AddContent(8, Text);
                builder.CloseElement();
            }
        }
        [Parameter]
        public string Icon { get; set; }

        [Parameter]
        public string IconColor { get; set; }
        [Parameter]
        public string Text { get; set; }

        /// <summary>
        /// Required: OnClick awaits it with no null check.
        /// </summary>
        [Parameter]
        public Func<Task> OnClickFunction { get; set; }
        /// <summary>
        /// Set only for the duration of OnClickFunction, and it decides which branch
        /// BuildRenderTree renders.
        /// </summary>
        public bool IsExecuting { get; set; } = false;
        #region Parents

        private async Task OnClick()
        {
            // Covers the gap between the first click and the re-render that hides the
            // clickable div. It stands outside the try, so a dropped click does not reach the
            // finally block and clear the flag of the action still running.
            if (IsExecuting)
            {
                return;
            }
            try
            {
                // Flag and re-render come before the await, so the spinner is visible while the
                // task runs.
                IsExecuting = true;
                StateHasChanged();
                await OnClickFunction();
            }
            finally
            {
                // In finally, so the entry reappears even when OnClickFunction throws, and the
                // exception still reaches the event dispatcher.
                IsExecuting = false;
                StateHasChanged();
            }
            
        }

        #endregion
        #region Services

        [Inject]
        private ToastService ToastService { get; set; }

        [Inject]
        private VibrationService VibrationService { get; set; }
        [Inject]
        private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private AppState AppState { get; set; }

        [Inject]
        private IWebAssemblyHostEnvironment HostEnvironment { get; set; }
        #endregion
    }
}
