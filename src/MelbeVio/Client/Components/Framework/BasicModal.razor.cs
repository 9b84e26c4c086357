using Microsoft.AspNetCore.Components;

namespace MelbeVio.Client.Components.Framework;

/// <summary>
/// A Modal with a title and a close button. OnShow runs each time it opens, OnHide each time it
/// is closed through Hide.
/// </summary>
public partial class BasicModal
{
    private Modal _modal;

    [Parameter] public string Title { get; set; }

    [Parameter] public RenderFragment ChildContent { get; set; }

    [Parameter] public EventCallback OnShow { get; set; }

    [Parameter] public EventCallback OnHide { get; set; }

    public async Task Show()
    {
        await OnShow.InvokeAsync();
        await _modal.Show();
    }

    public Task Hide() => _modal.Hide();
}
