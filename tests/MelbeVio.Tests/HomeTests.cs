/*
 * Covers the parts of the home screen. These are the greeting, today's slot list and its counts,
 * opening a slot, closing a day and approving a closed one, a pilot's pending requests,
 * statistics, confirming tomorrow's workday, the desk's open tasks, and whether tomorrow's pilots
 * have confirmed. Where a case needs it, the store is changed through Store.Write before
 * rendering.
 */
using Bunit;
using MelbeVio.Client;
using MelbeVio.Client.Components;
using MelbeVio.Client.Pages;
using MelbeVio.Server;
using MelbeVio.Shared;

namespace MelbeVio.Tests;

public class HomeTests : AppTest
{
    private static readonly DateTime Today = DataStore.Today;

    [Fact]
    public void GreetsThePilotAndAsksForTodaysSlots()
    {
        SignIn("pilot.a");
        var page = Render<Home>();
        page.WaitForAssertion(() => Assert.Equal("Hi Nina", page.Find("h1.title").TextContent));
        // The request's date uses DateTime.Today in yyyy-MM-dd form, not DataStore.Today.
        Eventually(() => Assert.Contains($"GET /api/slots?date={DateTime.Today:yyyy-MM-dd}", Requests));
    }

    [Fact]
    public void ListsTodaysSlotsWithCounts()
    {
        SignIn("desk");
        var list = Render<SlotList>(p => p.Add(x => x.Date, Today));
        // Today's seeded slots are listed in time order.
        list.WaitForAssertion(() => Assert.Equal(["09:00", "11:00", "14:00"], list.FindAll(".slot-time").Select(x => x.TextContent)));
        // 09:00: two pax bookings of 2 and 1, Nina (female) and Jonas (male); Tim is on request.
        Assert.Equal(["3", "1", "1"], list.FindAll("li")[0].QuerySelectorAll(".badge:not(.badge-indicator)").Select(x => x.TextContent.Trim()));
    }

    [Fact]
    public void OpensATappedSlot()
    {
        SignIn("driver");
        var list = Render<SlotList>(p => p.Add(x => x.Date, Today));
        // Tapping a slot's time navigates to that slot's page by its id.
        list.Tap("11:00");
        var slot = Read(s => s.Slots.Single(x => x.Date == Today && x.Time == TimeSpan.FromHours(11)));
        Assert.EndsWith($"/slots/{slot.Id}", Navigation.Uri);
    }

    [Fact]
    public void DeskClosesTheDay()
    {
        SignIn("desk");
        // Every registration is set to Completed before rendering, the state in which the close
        // prompt is tapped.
        Store.Write(() => Store.Registrations.ForEach(x => x.Status = SlotStatus.Completed));
        var list = Render<SlotList>(p => p.Add(x => x.Date, Today));
        list.Tap("Close day?");
        list.Tap("Yes", "Close slots");
        Eventually(() => Assert.All(Read(s => s.Slots.Where(x => x.Date == Today).ToList()), x => Assert.NotNull(x.ClosedAt)));
        // After closing, no list-group rows remain.
        list.WaitForAssertion(() => Assert.Empty(list.FindAll("div.list-group-item")));
    }

    [Fact]
    public void PilotApprovesTheSlotsOfAClosedDay()
    {
        SignIn("pilot.a");
        // Yesterday's day is used here. Approving sets ApprovedAt on each of the signed-in pilot's
        // registrations for that day.
        var list = Render<SlotList>(p => p.Add(x => x.Date, Today.AddDays(-1)));
        list.Tap("Approve slots?");
        list.Tap("Yes", "Approve slots");
        Eventually(() => Assert.All(Read(s => s.Registrations.Where(x => x.PilotId == User.Id && s.Slots.Single(y => y.Id == x.SlotId).Date == Today.AddDays(-1)).ToList()),
            x => Assert.NotNull(x.ApprovedAt)));
        list.WaitForAssertion(() => Assert.Empty(list.FindAll("div.list-group-item")));
    }

    [Fact]
    public void PilotSeesOwnPendingRequests()
    {
        SignIn("pilot.c");
        var requests = Render<SlotRegistrationRequests>();
        // pilot.c's pending request is for tomorrow at 11:00.
        requests.WaitForAssertion(() => Assert.Equal(Today.AddDays(1).ToShortDateWithDayString(), requests.Find(".slot-date").TextContent));
        Assert.Equal("11:00", requests.Find(".slot-date + div span").TextContent);
        Assert.Equal("Pending", requests.Find(".badge").TextContent);
    }

    [Fact]
    public void PilotSeesStatisticsAndNextWorkDay()
    {
        SignIn("pilot.a");
        // Today's 09:00 registration of pilot.a is marked Completed. Together with yesterday's,
        // that makes two flown slots. The month and year counts depend on the calendar. For
        // example, on the 1st of a month yesterday falls in the previous month, so the month count
        // is 1. On 1 January the year count drops to 1 as well.
        Store.Write(() => Registration(Today, 9).Status = SlotStatus.Completed);
        var stats = Render<Statistics>();
        // Flown: yesterday's 09:00 and today's 09:00; next work day: today's 11:00.
        stats.WaitForAssertion(() => Assert.Equal([Today.Day > 1 ? "2" : "1", Today.DayOfYear > 1 ? "2" : "1", Today.ToShortDateString()],
            stats.FindAll("h1").Select(x => x.TextContent)));
        // The badge shows the slot time of the next work day.
        Assert.Equal("11:00", stats.Find(".badge-slot-time").TextContent);
    }

    [Fact]
    public void PilotConfirmsTomorrowsWorkday()
    {
        SignIn("pilot.a");
        // All of pilot.a's registrations are completed first. Tomorrow's 09:00 is then reset to
        // Pending, so it remains as an open workday.
        Store.Write(() => Store.Registrations.Where(x => x.PilotId == User.Id).ToList().ForEach(x => x.Status = SlotStatus.Completed));
        Store.Write(() => Registration(Today.AddDays(1), 9).Status = SlotStatus.Pending);
        var stats = Render<Statistics>();
        stats.Tap("Confirm");
        stats.Tap("Confirm", "Workday Confirmation");
        // Confirmations are stored as tuples of user id and date.
        Eventually(() => Assert.Contains((User.Id, Today.AddDays(1)), Read(s => s.Confirmations.ToList())));
        // Once the workday is confirmed, its green button is gone.
        stats.WaitForAssertion(() => Assert.Empty(stats.FindAll("button.btn-success")));
    }

    [Fact]
    public void DeskSeesOpenTasksLinkingToDayAndRequests()
    {
        SignIn("desk");
        var tasks = Render<OpenTasks>();
        // Looks up an account id by user name. The `!` assumes that the account exists.
        string Id(string userName) => Store.FindAccount(userName)!.Id;
        // Assert.Equivalent ignores the order of the links: two request links and one link to
        // today's day page.
        tasks.WaitForAssertion(() => Assert.Equivalent(
            new[] { $"/slotregistrationrequests/{Id("pilot.c")}", $"/slotregistrationrequests/{Id("pilot.b")}", $"/day/{Today:yyyy-MM-dd}" },
            tasks.FindAll("a").Select(x => x.GetAttribute("href"))));
    }

    [Fact]
    public void DeskSeesWhetherTomorrowsPilotsConfirmed()
    {
        SignIn("admin");
        // Only pilot.a confirms tomorrow, so one pilot shows the help icon and the other the
        // checkmark.
        Store.Write(() => Store.Confirmations.Add((Store.FindAccount("pilot.a")!.Id, Today.AddDays(1))));
        var pilots = Render<TomorrowsPilots>();
        pilots.WaitForAssertion(() => Assert.Equal(2, pilots.FindAll("li").Count));
        Assert.Equal(["Jonas Weber help-outline", "Nina Brunner checkmark-outline"],
            pilots.FindAll("li").Select(x => x.TextContent.Trim() + " " + x.QuerySelector("ion-icon")!.GetAttribute("name")));
    }

    /// <summary>
    /// Finds the signed-in user's one registration on the given date and hour. `is var slot` binds
    /// the slot so that both date and hour are tested in one expression. Single throws if there are
    /// zero matches or more than one.
    /// </summary>
    private SlotRegistration Registration(DateTime date, int hour) =>
        Store.Registrations.Single(x => x.PilotId == User.Id && Store.Slots.Single(y => y.Id == x.SlotId) is var slot && slot.Date == date && slot.Time.Hours == hour);
}
