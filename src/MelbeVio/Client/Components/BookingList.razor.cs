/*
 * Shows the bookings of one slot, fetched from the API when parameters are set and again on each
 * data-change notification. The touch handlers compare later touches with the one recorded at
 * touch start. While the finger moves, they toggle per-booking action flags with a short
 * vibration. A long enough rightward swipe on a booking without a State selects it and opens a
 * confirmation dialog. CheckIn then posts a check-in for the selected booking and clears the
 * selection.
 */
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Services;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using System.Net.Http.Json;


namespace MelbeVio.Client.Components;

public partial class BookingList : DataComponent
{
    /// <summary>
    /// Swipe sets SelectedBookingId just before showing this dialog, and CheckIn posts for that id.
    /// </summary>
    private Modal checkInConfirmationModal;
    /// <summary>
    /// Both move and swipe handling measure from this touch and return early while it is still
    /// null.
    /// </summary>
    private TouchPoint referencePoint;

    [Inject] private HttpClient Http { get; set; }
    [Inject] private ToastService ToastService { get; set; }
    [Inject] private VibrationService VibrationService { get; set; }
    [Inject] private ILocalStorageService LocalStorage { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] AppState AppState { get; set; }
    [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; }
    [Parameter] public Guid SlotId { get; set; }

    private List<Booking> Bookings { get; set; }
    private Guid? SelectedBookingId { get; set; }
    /// <summary>
    /// Horizontal pixel distance a gesture must exceed; the comparison is strict, so exactly 180
    /// does not count.
    /// </summary>
    private int minDistance = 180;

    protected override async Task OnParametersSetAsync()
    {
        await Load();
    }

    /// <summary>
    /// async void: an exception thrown by Load here is not awaited by the caller, so it is caught
    /// here and the list stays as it was.
    /// </summary>
    public async override void OnNotifyDataChanged(object sender, EventArgs eventArgs)
    {
        try
        {
            await Load();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private async Task Load()
    {
        // Replaces the whole list, so any action flags set on the previous items are lost;
        // StateHasChanged re-renders with the new data.
        Bookings = await Http.GetFromJsonAsync<List<Booking>>($"api/slots/{SlotId}/bookings");
        this.StateHasChanged();
    }

    private void HandleOnClick(MouseEventArgs t, Guid bookingId)
    {
        Navigation.NavigateTo($"/bookings/{bookingId}");
    }

    private void HandleTouchStart(TouchEventArgs t)
    {
        this.referencePoint = t.TargetTouches[0];
    }

    private async Task HandleTouchMove(TouchEventArgs t, Guid bookingId)
    {
        try
        {
            if (this.referencePoint == null) return;
            var lastTouch = t.ChangedTouches.Last();
            // dx is start minus current: moving from X=400 to X=150 gives dx=250, a leftward move
            // past the threshold.
            var dx = referencePoint.ClientX - lastTouch.ClientX;

            var booking = this.Bookings.FirstOrDefault(x => x.Id == bookingId);

            // A leftward move arms RightActionActive and a rightward one arms LeftActionActive;
            // each vibrates only when the flag turns on, so further move events do not buzz again.
            if (dx > 0 && Math.Abs(dx) > minDistance)
            {
                if (booking.RightActionActive) return;
                await VibrationService.VibrateAsync(80);
                booking.RightActionActive = true;
            }
            else if (dx < 0 && Math.Abs(dx) > minDistance)
            {
                if (booking.LeftActionActive) return;
                await VibrationService.VibrateAsync(80);
                booking.LeftActionActive = true;
            }
            else
            {
                // Returning within the threshold clears both flags, vibrating only if one was set.
                if (!booking.LeftActionActive && !booking.RightActionActive) return;
                await VibrationService.VibrateAsync(80);
                booking.LeftActionActive = false;
                booking.RightActionActive = false;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Check-in is offered only on a rightward swipe (finger ends right of where it started, so dx
    /// is negative) longer than minDistance pixels. A leftward swipe is only logged.
    /// </summary>
    private async Task Swipe(TouchEventArgs t, Guid bookingId)
    {
        try
        {
            if (this.referencePoint == null) return;

            var lastTouch = t.ChangedTouches.Last();
            var dx = referencePoint.ClientX - lastTouch.ClientX;

            if (dx > 0 && Math.Abs(dx) > minDistance)
            {
                Console.WriteLine("swiped left {0}", dx);
            }
            else if (dx < 0 && Math.Abs(dx) > minDistance)
            {
                Console.WriteLine("swiped right {0}", dx);
                var booking = this.Bookings.SingleOrDefault(x => x.Id == bookingId);
                // Bookings that already have a State are skipped; an id not found in the list
                // still opens the dialog.
                if ((booking is not null) && booking.State is not null) { return; }
                SelectedBookingId = bookingId;
                await checkInConfirmationModal.Show();
            }
            else
            {
                Console.WriteLine("Swipe more please");
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task CheckIn()
    {
        try
        {
            // A non-success status only shows a toast; an exception from the request propagates
            // once the finally block has run.
            var response = await Http.PostAsync($"api/bookings/{SelectedBookingId}/checkin", null);
            if (!response.IsSuccessStatusCode)
            {
                ToastService.ShowToast("Failed to check in.");
            }
        }
        finally
        {
            // Clears the selection in every outcome, so another check-in needs a new swipe.
            SelectedBookingId = null;
        }
    }

}
