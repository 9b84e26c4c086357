/*
 * Shows one toast message driven by ToastService events. OnShow stores the text and makes it
 * visible, and OnHide hides it, each followed by a re-render. The handlers are attached on
 * initialization and detached on disposal.
 */
using Microsoft.AspNetCore.Components;

namespace MelbeVio.Client.Components.Framework;

public partial class ToastComponent : IDisposable
{
    protected bool IsVisible { get; set; }
    protected string Message { get; set; }

    protected override void OnInitialized()
    {
        // Subscribe to toast events
        ToastService.OnShow += ShowToast;
        ToastService.OnHide += HideToast;
    }

    private void ShowToast(string message)
    {
        Message = message;
        IsVisible = true;
        StateHasChanged();
    }

    private void HideToast()
    {
        IsVisible = false;
        StateHasChanged();
    }

    /// <summary>
    /// Detaching stops the service from calling back into a disposed component.
    /// </summary>
    public void Dispose()
    {
        Console.WriteLine("Toast dispose");
        // Unsubscribe from the events when component is disposed
        ToastService.OnShow -= ShowToast;
        ToastService.OnHide -= HideToast;
    }
}
