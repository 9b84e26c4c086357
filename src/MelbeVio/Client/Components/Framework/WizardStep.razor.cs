using Microsoft.AspNetCore.Components;

namespace MelbeVio.Client.Components.Framework;

/// <summary>
/// The WizardStep component is a component that is used to display a step in the wizard. This
/// must be placed as a child of the Wizard component.
/// </summary>
public partial class WizardStep
{
    /// <summary>
    /// Comes from the enclosing Wizard. Outside one it is null, and OnInitialized will throw.
    /// </summary>
    [CascadingParameter] public Wizard Parent { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }
    
    protected override void OnInitialized()
    {
        // Steps register in the order they initialise, and that order sets the order of the wizard
        // steps.
        Parent.AddStep(this);
    }
}
