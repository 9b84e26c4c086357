/*
 * Blazor modal that opens and closes its element through the JavaScript functions modalShow and
 * modalHide, keyed by ElementId, and then re-renders. Hide also runs OnHide once the hide call has
 * finished.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace MelbeVio.Client.Components.Framework;

public partial class Modal
{
    [Inject] public IJSRuntime JSRuntime { get; set; }

    [Parameter] public RenderFragment ChildContent { get; set; }

    [Parameter] public string CssClass { get; set; }
    
    [Parameter]
    public string ElementId { get; set; } = Guid.NewGuid().ToString();

    [Parameter] public EventCallback OnHide { get; set; }

    public async Task Show()
    {
        await JSRuntime.InvokeVoidAsync("modalShow", ElementId);
        StateHasChanged();
    }

    public async Task Hide()
    {
        await JSRuntime.InvokeVoidAsync("modalHide", ElementId);

        if (OnHide.HasDelegate)
        {
            await OnHide.InvokeAsync();
        }

        StateHasChanged();
    }
}
