/*
 * Base for components that rerun their own logic whenever AppState raises NotifyDataChanged:
 * subscribing happens at initialization and unsubscribing on dispose.
 */
using Microsoft.AspNetCore.Components;
using MelbeVio.Client.Services;

namespace MelbeVio.Client;
public abstract class DataComponent : ComponentBase, IDisposable
{
    bool _disposedValue = false;

    [Inject] AppState AppState { get; set; }
    protected override void OnInitialized()
    {
        AppState.NotifyDataChanged += OnNotifyDataChanged;
    }

    public abstract void OnNotifyDataChanged(object? sender, EventArgs eventArgs);

    /// <summary>
    /// Unsubscribing matters because the event holds a reference to this component; the flag keeps
    /// a second Dispose from unhooking again.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if(!_disposedValue)
        {
            if(disposing)
            {
                // free managed resources
                AppState.NotifyDataChanged -= OnNotifyDataChanged;
            }
            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
