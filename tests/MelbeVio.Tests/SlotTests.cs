/*
 * Tests the slot Details page, BookingList and PilotList with driver, pilot and desk accounts. The
 * Slot helper locates slots by date and hour, and SwipeRightAndConfirm simulates a swipe with
 * touch events. Some tests change the store between rendering and acting, so the action is refused
 * and a toast must report it. Outcomes are read back from Store.Bookings and Store.Registrations,
 * or from the list that Toasts returns.
 */
using Bunit;
using MelbeVio.Client.Components;
using MelbeVio.Client.Pages.Slots;
using MelbeVio.Client.Services;
using MelbeVio.Client.Shared;
using MelbeVio.Server;
using MelbeVio.Shared;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace MelbeVio.Tests;

public class SlotTests : AppTest
{
    /// <summary>
    /// Fixed from DataStore.Today so that slot lookups and the date shown in the table use the same
    /// day.
    /// </summary>
    private static readonly DateTime Today = DataStore.Today;

    [Fact]
    public void ShowsTheSlotWithBackArrow()
    {
        SignIn("pilot.b");
        var page = Render<Details>(p => p.Add(x => x.Id, Slot(Today, 9).Id));
        // The expected cells, in table order, are today's date, 09:00 and the values 2 and 3.
        page.WaitForAssertion(() => Assert.Equal([Today.ToShortDateString(), "09:00", "2", "3"], page.FindAll("table td").Select(x => x.TextContent.Trim())));
        // Opening a slot must enable the back arrow through the shared AppState service.
        Assert.True(Services.GetRequiredService<AppState>().GoBackEnabled);
    }

    [Fact]
    public void ListsTheBookingsOfTheSlot()
    {
        SignIn("pilot.a");
        var list = Render<BookingList>(p => p.Add(x => x.SlotId, Slot(Today, 9).Id));
        list.WaitForAssertion(() => Assert.Equal(2, list.FindAll("li").Count));
        // The :not selectors skip the layout wrapper spans, so each remaining span is one
        // displayed value, listed in order for the first booking.
        Assert.Equal(["2", "Liam Müller", "Hotel Eiger", "Höhematte", "Wants photos", "CHF 180.00"],
            list.FindAll("li")[0].QuerySelectorAll("span:not(.d-flex):not(.flex-column)").Select(x => x.TextContent.Trim()));
        Assert.Equal(["1", "Sofia Rossi", "--", "Station", "--", "Paid"],
            list.FindAll("li")[1].QuerySelectorAll("span:not(.d-flex):not(.flex-column)").Select(x => x.TextContent.Trim()));
    }

    [Fact]
    public void OpensATappedBooking()
    {
        SignIn("driver");
        var list = Render<BookingList>(p => p.Add(x => x.SlotId, Slot(Today, 11).Id));
        list.Tap("Noah Keller");
        // The expected URI is built from the booking's id in the store, so tapping the name must
        // navigate to that booking's route.
        Assert.EndsWith($"/bookings/{Read(s => s.Bookings.Single(x => x.Booking.Name == "Noah Keller").Booking.Id)}", Navigation.Uri);
    }

    [Fact]
    public async Task DriverChecksInABookingBySwipingRight()
    {
        SignIn("driver");
        var list = Render<BookingList>(p => p.Add(x => x.SlotId, Slot(Today, 11).Id));
        await SwipeRightAndConfirm(list);
        Eventually(() => Assert.Equal(BookingState.CheckedIn, Read(s => s.Bookings.Single(x => x.Booking.Name == "Noah Keller").Booking.State)));
    }

    [Fact]
    public async Task DriverIsToldWhenACheckInIsRefused()
    {
        SignIn("driver");
        var toasts = Toasts();
        var list = Render<BookingList>(p => p.Add(x => x.SlotId, Slot(Today, 11).Id));
        // Waiting for the rendered row first ensures the list has loaded the booking before the
        // store removes it.
        list.WaitForElement("li.swipe-container");
        // The booking is cancelled meanwhile.
        Store.Write(() => Store.Bookings.RemoveAll(x => x.Booking.Name == "Noah Keller"));
        // Swiping and confirming a booking that no longer exists must end with the single failure
        // toast.
        await SwipeRightAndConfirm(list);
        list.WaitForAssertion(() => Assert.Equal(["Failed to check in."], toasts));
    }

    [Fact]
    public void DeskSeesPilotsAndPilotsOnRequest()
    {
        SignIn("desk");
        var list = Render<PilotList>(p => p.Add(x => x.SlotId, Slot(Today, 9).Id));
        // Three items in total. The assertions then place category A in the first item and pilot.c
        // in the second list.
        list.WaitForAssertion(() => Assert.Equal(3, list.FindAll("li").Count));
        Assert.Contains("Category: A", list.FindAll("li")[0].TextContent);
        Assert.Contains("Tim Huber", list.FindAll("ul")[1].TextContent);
    }

    [Fact]
    public void DeskSetsOnePilotsFlightStatus()
    {
        SignIn("desk");
        var slot = Slot(Today, 9);
        var list = Render<PilotList>(p => p.Add(x => x.SlotId, slot.Id).Add(x => x.OnClickEnabled, true));
        list.Tap("Jonas Weber");
        list.Tap("Double air time", "Unpaid no show");
        // After the choice, the registration of pilot.b on the 09:00 slot must carry
        // DoubleAirTime.
        Eventually(() => Assert.Equal(SlotStatus.DoubleAirTime, Read(s => s.Registrations.Single(x => x.SlotId == slot.Id && x.PilotId == Store.FindAccount("pilot.b")!.Id).Status)));
    }

    [Fact]
    public void DeskIsToldWhenAFlightStatusIsRefused()
    {
        SignIn("desk");
        var toasts = Toasts();
        var slot = Slot(Today, 9);
        var list = Render<PilotList>(p => p.Add(x => x.SlotId, slot.Id).Add(x => x.OnClickEnabled, true));
        list.Tap("Jonas Weber");
        // Jonas approves his flight meanwhile; only an Admin may change it now.
        Store.Write(() => Store.Registrations.Single(x => x.SlotId == slot.Id && x.PilotId == Store.FindAccount("pilot.b")!.Id).ApprovedAt = DataStore.Now);
        list.Tap("Double air time", "Unpaid no show");
        // Setting ApprovedAt after the tap but before choosing a status must make the change fail,
        // with exactly one failure toast.
        list.WaitForAssertion(() => Assert.Equal(["Failed to set the status."], toasts));
    }

    [Fact]
    public void DeskIsToldAnApprovedSlotCannotChange()
    {
        SignIn("desk");
        // Yesterday's 09:00 slot is used, and tapping a pilot there must open the notice that the
        // slot is already approved.
        var list = Render<PilotList>(p => p.Add(x => x.SlotId, Slot(Today.AddDays(-1), 9).Id).Add(x => x.OnClickEnabled, true));
        list.Tap("Nina Brunner");
        AssertOpened(list, "Slot already approved");
    }

    [Fact]
    public void DeskUpdatesTheSlotStatusFromTheHeader()
    {
        SignIn("desk");
        var slot = Slot(Today, 11);
        // Details is rendered below AppHeader with Id passed by name, so the header button the
        // test clicks exists.
        var page = RenderBelow<AppHeader, Details>(("Id", slot.Id));
        page.WaitForElement(".right .headerButton").Click();
        page.Tap("No pax", "Set status to?");
        // Every registration of the 11:00 slot must end with NoPax, not just one pilot's
        // registration.
        Eventually(() => Assert.All(Read(s => s.Registrations.Where(x => x.SlotId == slot.Id).ToList()), x => Assert.Equal(SlotStatus.NoPax, x.Status)));
    }

    /// <summary>
    /// Simulates a right swipe in which the touch starts at x=20 and moves to x=250, a 230-pixel
    /// drag. The left action must be active before the touch ends, and then the check-in
    /// confirmation is answered Yes.
    /// </summary>
    private static async Task SwipeRightAndConfirm(IRenderedComponent<BookingList> list)
    {
        list.WaitForElement("li.swipe-container");
        // InvokeAsync runs each touch handler on the renderer's dispatcher, one after another.
        await list.InvokeAsync(() => list.Find("li").TouchStart(new TouchEventArgs { TargetTouches = [new TouchPoint { ClientX = 20 }] }));
        await list.InvokeAsync(() => list.Find("li").TouchMove(new TouchEventArgs { ChangedTouches = [new TouchPoint { ClientX = 250 }] }));
        list.WaitForAssertion(() => Assert.NotNull(list.Find(".action.left.active")));
        await list.InvokeAsync(() => list.Find("li").TouchEnd(new TouchEventArgs { ChangedTouches = [new TouchPoint { ClientX = 250 }] }));
        list.Tap("Yes", "Check-In");
    }

    /// <summary>
    /// Single throws unless exactly one slot matches the date and hour, so the fixture needs one
    /// slot per hour and day.
    /// </summary>
    private Slot Slot(DateTime date, int hour) => Read(s => s.Slots.Single(x => x.Date == date && x.Time.Hours == hour));
}
