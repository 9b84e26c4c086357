using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelbeVio.Client.Services;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace MelbeVio.Client.Components.Framework
{
    public class Wizard : ComponentBase
    {
        private const string ScopeAttribute = "b-i4owvqipps";

        private List<WizardStep> Steps = new List<WizardStep>();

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

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public WizardStep ActiveStep { get; set; }

        [Parameter]
        public EventCallback OnCompleted { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascades this instance so child steps can find the wizard and register.
            builder.OpenComponent<CascadingValue<Wizard>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "class", "p-4 mb-4");
                content.AddAttribute(5, ScopeAttribute);
                content.AddContent(6, ChildContent);
                content.CloseElement();
                content.AddMarkupContent(7, "\n\n    ");
                content.OpenElement(8, "ol");
                content.AddAttribute(9, "class", "carousel-indicators");
                content.AddAttribute(10, ScopeAttribute);
                // One indicator per registered step, with only the active one marked.
                foreach (var step in Steps)
                {
                    content.OpenElement(11, "li");
                    content.AddAttribute(12, "class", ActiveStep == step ? "active" : "");
                    content.AddAttribute(13, ScopeAttribute);
                    content.CloseElement();
                }
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Registration order is step order; adding the same step twice gives it two positions.
        /// </summary>
        public void AddStep(WizardStep step)
        {
            Steps.Add(step);
        }

        public async Task Next()
        {
            // On the last step nothing advances; completion is signalled and ActiveStep stays put,
            // so a later Next call fires OnCompleted again.
            if (ActiveStep == Steps.Last())
            {
                await OnCompleted.InvokeAsync();
                return;
            }

            // Advances by position in registration order; assumes ActiveStep is one of the
            // registered steps, since an unknown step gives index -1 and jumps to the first.
            ActiveStep = Steps[Steps.IndexOf(ActiveStep) + 1];
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Steps register themselves during the first render, so the first step can only be
                // chosen afterwards; this overrides any ActiveStep passed as a parameter and
                // throws if no step was added.
                ActiveStep = Steps[0];
                // Needed because changing ActiveStep after rendering does not trigger a render by
                // itself.
                StateHasChanged();
            }
        }
    }
}
