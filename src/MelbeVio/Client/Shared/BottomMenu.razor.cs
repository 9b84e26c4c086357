/*
 * Keeps the bottom menu's push-notification state in step with browser local storage. On
 * initialization it loads the stored notification count, works out whether push is usable and
 * subscribes to the storage Changed event. After the first render it hands JavaScript a reference
 * to the component, so script can call UpdateNotificationCount. That method increments the stored
 * count, and the resulting storage change reaches LocalStorageChanged, which reloads the affected
 * value and re-renders. Dispose removes the subscription and releases the JavaScript reference.
 */
using System;
using System.Threading.Tasks;

using Blazored.LocalStorage;

using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace MelbeVio.Client.Shared;

public partial class BottomMenu : IDisposable
{
    private DotNetObjectReference<BottomMenu> bottomMenuRef;
    private bool _pushNotificationsEnabled;
    private int _notificationCount;

    protected override async Task OnInitializedAsync()
    {
        _notificationCount = await LocalStorage.GetItemAsync<int>(Constants.LocalStorage.PushNotificationCount);

        // The && chain short-circuits: if the browser lacks push support, the later checks do not
        // run. All three must be true for the flag to be set.
        _pushNotificationsEnabled = await WebPushService.HasPushSupport()
             && await WebPushService.HasPushEnabled()
             && await LocalStorage.GetItemAsync<bool>(Constants.LocalStorage.PushNotificationsEnabled);

        LocalStorage.Changed += LocalStorageChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Created only on the first render, so script receives a single reference for the
            // component's lifetime.
            bottomMenuRef = DotNetObjectReference.Create(this);
            await JSRuntime.InvokeVoidAsync("bottomMenu.init", bottomMenuRef);
        }
    }

    /// <summary>
    /// Script calls this through the reference passed to bottomMenu.init, using MelbeVio.Client as
    /// the method identifier. For example, a stored count of 2 becomes 3 and is written back.
    /// </summary>
    [JSInvokable("MelbeVio.Client")]
    public async Task UpdateNotificationCount()
    {
        _notificationCount = await LocalStorage.GetItemAsync<int>(Constants.LocalStorage.PushNotificationCount);
        _notificationCount++;
        await LocalStorage.SetItemAsync(Constants.LocalStorage.PushNotificationCount, _notificationCount);
    }

    private async void LocalStorageChanged(object? sender, ChangedEventArgs args)
    {
        try
        {
            Console.WriteLine("LocalStorageChanged: " + args.Key);
            switch (args.Key)
            {
                case Constants.LocalStorage.PushNotificationsEnabled:
                    _pushNotificationsEnabled = await WebPushService.HasPushSupport()
                        && await WebPushService.HasPushEnabled()
                        && await LocalStorage.GetItemAsync<bool>(Constants.LocalStorage.PushNotificationsEnabled);
                    break;

                case Constants.LocalStorage.PushNotificationCount:
                    _notificationCount = await LocalStorage.GetItemAsync<int>(Constants.LocalStorage.PushNotificationCount);
                    break;

                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
        finally
        {
            // Runs even when a lookup throws, so the menu re-renders with whatever values were
            // loaded last.
            StateHasChanged();
        }
    }

    public void Dispose()
    {
        // Removing the handler stops the shared local storage service from calling back into a
        // disposed component.
        LocalStorage.Changed -= LocalStorageChanged;
        bottomMenuRef?.Dispose();
    }
}
