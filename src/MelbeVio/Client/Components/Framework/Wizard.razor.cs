using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace MelbeVio.Client.Components.Framework;

/// <summary>
/// The Wizard component is a component that allows you to create a wizard. The wizard
/// can have multiple steps.
///
/// <example>
/// @code {
///        private void OnFinish()
///        {
///            Console.WriteLine("Finish clicked");
///            ToastService.Show("Finish clicked");
///        }
/// }
/// <Wizard OnFinish="OnFinish">
///     <WizardStep>
///         <h2>Wizard Step 1</h2>
///         <p>This is the content of wizard step 1.</p>
///     </WizardStep>
///     <WizardStep>
///         <h2>Wizard Step 2</h2>
///         <p>This is the content of wizard step 2.</p>
///     </WizardStep>
///     <WizardStep>
///         <h2>Wizard Step 3</h2>
///         <p>This is the content of wizard step 3.</p>
///     </WizardStep>
/// </Wizard>
/// </example>
/// </summary>
public partial class Wizard
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    [CascadingParameter] public EditContext EditContext { get; set; } = default!;

    [Parameter] public EventCallback OnFinish { get; set; }

    [Parameter] public EventCallback OnCompleted { get; set; }

    /// <summary>
    /// The currently active step.
    /// </summary>
    [Parameter] public WizardStep ActiveStep { get; set; }

    /// <summary>
    /// Sets the currently active step.
    /// </summary>
    /// <param name="step">Will set the active step.</param>
    public void SetActiveStep(WizardStep step)
    {
        ActiveStep = step;
        StateHasChanged();
    }

    /// <summary>
    /// I wrote this so that the WizardStep component can call it in the OnInitialized method.
    /// </summary>
    /// <param name="step">To add to the list.</param>
    public void AddStep(WizardStep step)
    {
        // The first step to register becomes active, so the wizard opens on its first child step.
        Steps.Add(step);

        if (ActiveStep == null)
        {
            ActiveStep = step;
        }

        StateHasChanged();
    }

    private List<WizardStep> Steps { get; set; } = new();

    /// <summary>
    /// On the last step this calls OnFinish instead of moving on, and awaits it, so an exception
    /// from OnFinish reaches the click that finished.
    /// </summary>
    private async Task NextStep()
    {
        var currentStepIndex = Steps.IndexOf(ActiveStep);
        if (currentStepIndex < Steps.Count - 1)
        {
            SetActiveStep(Steps[currentStepIndex + 1]);
        }
        else
        {
            await OnFinish.InvokeAsync();
        }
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

        // Advances by position in registration order.
        SetActiveStep(Steps[Steps.IndexOf(ActiveStep) + 1]);
    }

    /// <summary>
    /// On the first step nothing happens. The Back button is disabled in that case too.
    /// </summary>
    private void PreviousStep()
    {
        var currentStepIndex = Steps.IndexOf(ActiveStep);
        if (currentStepIndex > 0)
        {
            SetActiveStep(Steps[currentStepIndex - 1]);
        }
    }
}
