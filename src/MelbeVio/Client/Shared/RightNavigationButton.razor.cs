/*
 * Renders a header button as a div holding an ion-icon whose name and class come from Icon and
 * IconColor, and runs the caller's OnClickFunction when it is clicked. While that task is awaited,
 * IsExecuting swaps the div for a Spinner, so the button cannot be pressed again until the task
 * ends. The finally block in OnClick restores the button even if the task throws.
 */
using System;
using System.Threading.Tasks;

using MelbeVio.Client.Services;

using CurrieTechnologies.Razor.Vibration;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;

namespace MelbeVio.Client.Shared
{
    public class RightNavigationButton : ComponentBase
    {
        /// <summary>
        /// The two branches use separate sequence numbers (0, and 1 to 6), so a change of
        /// IsExecuting makes the diff replace the spinner subtree with the div subtree, or the
        /// other way round, rather than patching one into the other.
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
                // Because the callback is created with this component as receiver, Blazor
                // re-renders the component once the awaited OnClick completes.
                builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => {
                  await OnClick();
                }));
                builder.AddAttribute(3, "class", "headerButton");
                builder.OpenElement(4, "ion-icon");
                builder.AddAttribute(5, "class", IconColor);
                builder.AddAttribute(6, "name", Icon);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        [Parameter]
        public string Icon { get; set; }

        [Parameter]
        public string IconColor { get; set; }

        /// <summary>
        /// It must be set: OnClick awaits it without a null check.
        /// </summary>
        [Parameter]
        public Func<Task> OnClickFunction { get; set; }
        /// <summary>
        /// True only while OnClickFunction is running, and BuildRenderTree reads it to choose the
        /// spinner or the button.
        /// </summary>
        public bool IsExecuting { get; set; } = false;
        #region Parents

        private async Task OnClick()
        {
            // Guards against a second click landing before the first re-render removes the
            // div. It stands outside the try, so a dropped click does not reach the finally block
            // and clear the flag of the action still running.
            if (IsExecuting)
            {
                return;
            }
            try
            {
                // The flag is set and the re-render requested before the await, so the spinner
                // shows while the task is still pending.
                IsExecuting = true;
                StateHasChanged();
                await OnClickFunction();
            }
            finally
            {
                // Reset in finally, so a throwing OnClickFunction still brings the button back;
                // the exception still propagates to the event dispatcher.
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
