using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace MelbeVio.Client.Components.Framework;

/// <summary>
/// A button whose owner switches it into a disabled busy state, with a spinner, while its action runs.
/// </summary>
public partial class ActionButton
{
    private bool _isBusy;

    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    [Parameter] public RenderFragment ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> AdditionalAttributes { get; set; }

    public void ChangeBusyState(bool busy)
    {
        _isBusy = busy;
        StateHasChanged();
    }
}
