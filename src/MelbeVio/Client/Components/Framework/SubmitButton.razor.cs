using Microsoft.AspNetCore.Components;

namespace MelbeVio.Client.Components.Framework;

/// <summary>
/// The "Button" component should be used by for the functionality of the button. It
/// also will disable the button when it is busy and show the busy message.
/// </summary>
public partial class SubmitButton
{
    /// <summary>
    /// While true, the button is disabled and shows a spinner with BusyMessage in place of Text.
    /// </summary>
    [Parameter] public bool IsBusy { get; set; } = false;

    [Parameter] public string Text { get; set; }

    [Parameter] public string BusyMessage { get; set; }
}
