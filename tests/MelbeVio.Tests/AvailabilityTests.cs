/*
 * Drives the Availability page as pilots and as the desk, against the in-process server and each
 * test's own seeded DataStore. It covers a pilot's upcoming days and badges, opening a tapped day,
 * the sign-in deadline lock, signing in for one or several days, and the desk adding slots. Dates
 * are offsets from DataStore.Today. Results are checked in the store through Read inside
 * Eventually, because the server writes on other threads. Day, TapDay and FindDay find a day's
 * list item by its formatted date text.
 */
using System.Globalization;
using AngleSharp.Dom;
using Bunit;
using MelbeVio.Client;
using MelbeVio.Client.Pages;
using MelbeVio.Server;
using MelbeVio.Shared;

namespace MelbeVio.Tests;

public class AvailabilityTests : AppTest
{
    /// <summary>
    /// Taken once when the class loads; every date below is an offset from it.
    /// </summary>
    private static readonly DateTime Today = DataStore.Today;

    [Fact]
    public void PilotSeesUpcomingDaysWithOwnSlotsTagsAndPilotCounts()
    {
        SignIn("pilot.a");
        var page = Render<Availability>();
        var day = Day(page, Today.AddDays(2));
        // Indicator badges are filtered out, so only the time, tag and count badges of day +2 are
        // compared, in page order.
        Assert.Equal(["09:00", "School group", "0 - 2"], day.QuerySelectorAll(".badge:not(.badge-indicator)").Select(x => x.Text()));
        // The title uses the current culture's month name, so the expectation follows whatever
        // culture the run uses.
        Assert.Contains(page.FindAll(".listview-title"), x => x.TextContent == $"{CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Today.Month)} {Today.Year}");
    }

    [Fact]
    public void DeskOpensTheDayOfATappedDay()
    {
        SignIn("desk");
        var page = Render<Availability>();
        TapDay(page, Today.AddDays(3));
        Assert.EndsWith($"/day/{Today.AddDays(3):yyyy-MM-dd}", Navigation.Uri);
    }

    /// <summary>
    /// With -30 the deadline lies half an hour before DataStore.Now, so the day shows a closed lock
    /// and the deadline notice; with +30 it is still open.
    /// </summary>
    [Theory]
    [InlineData(-30, "lock-closed", "The sign-in deadline for this day has passed.")]
    [InlineData(30, "lock-open", "Feel free to change your availability for this day.")]
    public void SignInDeadlineInZurichTimeLocksTheDay(int minutes, string icon, string notice)
    {
        SignIn("pilot.a");
        // Every slot on day +3 gets the same deadline, so the lock does not depend on which slot
        // the page reads.
        Store.Write(() => Store.Slots.Where(x => x.Date == Today.AddDays(3)).ToList().ForEach(x => x.SignInDeadline = DataStore.Now.AddMinutes(minutes)));
        var page = Render<Availability>();
        Assert.Equal(icon, Day(page, Today.AddDays(3)).QuerySelector("ion-icon")!.GetAttribute("name"));
        TapDay(page, Today.AddDays(3));
        // Waiting for the first slot's checkbox ensures the day's form has rendered before the
        // alert is read.
        page.WaitForElement($"#signed-in-{Read(s => s.Slots.First(x => x.Date == Today.AddDays(3)).Id)}");
        Assert.StartsWith(notice, page.Find(".alert").Text());
    }

    [Fact]
    public void PilotChangesOneDay()
    {
        SignIn("pilot.a");
        // Single requires exactly one seeded 11:00 slot on day +2.
        var slot = Read(s => s.Slots.Single(x => x.Date == Today.AddDays(2) && x.Time.Hours == 11));
        var page = Render<Availability>();
        TapDay(page, Today.AddDays(2));
        page.Enter($"#signed-in-{slot.Id}", true);
        page.Submit($"#signed-in-{slot.Id}");
        // Two registrations are expected afterwards: the seeded 09:00 one plus the newly checked
        // 11:00 one. These match the two success badges asserted next.
        Eventually(() => Assert.Equal(2, Read(s => s.Registrations.Count(x => x.PilotId == User.Id && s.Slots.Single(y => y.Id == x.SlotId).Date == Today.AddDays(2)))));
        page.WaitForAssertion(() => Assert.Equal(["09:00", "11:00"], FindDay(page, Today.AddDays(2))!.QuerySelectorAll(".badge-success").Select(x => x.TextContent)));
    }

    [Fact]
    public void PilotSignsInForSeveralDays()
    {
        SignIn("pilot.b");
        var date = Today.AddDays(5);
        var page = Render<Availability>();
        page.Tap("Sign in");
        page.Enter("#sign-in-time", SignInTime.Day.ToString());
        // The calendar is paged forward until its header reads the target month, since day +5 may
        // fall in the next month. The header must match the MMMM yyyy format of the current
        // culture.
        while (page.Find(".sf-calendar strong").TextContent != date.ToString("MMMM yyyy"))
        {
            page.Find("button[title='Next month']").Click();
        }
        // Picking the day by its number relies on that number appearing on exactly one calendar
        // button.
        page.FindAll(".sf-calendar button").Single(x => x.TextContent == date.Day.ToString()).Click();
        page.Submit(".sf-calendar");
        // Signing in by day for day +5 must register pilot.b for three slots on that date.
        Eventually(() => Assert.Equal(3, Read(s => s.Registrations.Count(x => x.PilotId == User.Id && s.Slots.Single(y => y.Id == x.SlotId).Date == date))));
    }

    [Fact]
    public void DeskCreatesSlots()
    {
        SignIn("desk");
        var start = Today.AddDays(10);
        var page = Render<Availability>();
        page.Tap("Add slots");
        // The last modal's date inputs are filled in order: index 0 is the start (day +10), index
        // 1 is day +11, and index 2 is the day before the start.
        page.Enter(".modal:last-of-type input[type=date]", start.ToString("yyyy-MM-dd"));
        page.Enter(".modal:last-of-type input[type=date]", start.AddDays(1).ToString("yyyy-MM-dd"), 1);
        page.Enter(".modal:last-of-type input[type=date]", start.AddDays(-1).ToString("yyyy-MM-dd"), 2);
        page.Enter(".modal:last-of-type input[type=time]", "17:30");
        // The two add clicks and the submit must yield two times per day, 08:00 and 09:15.
        page.Find("ion-icon[name=add-circle-outline]").Click();
        page.Find("ion-icon[name=add-circle-outline]").Click();
        page.Submit("ion-icon[name=add-circle-outline]");
        // Four slots are expected, two dates by two times, ordered by date and then by time.
        Eventually(() => Assert.Equal(
            [(start, "08:00"), (start, "09:15"), (start.AddDays(1), "08:00"), (start.AddDays(1), "09:15")],
            Read(s => s.Slots.Where(x => x.Date >= start).OrderBy(x => x.Date).ThenBy(x => x.Time).Select(x => (x.Date, x.Time.ToString("hh\\:mm"))).ToList())));
        // The deadline is start minus one day plus 17.5 hours, which is 17:30 on day +9, as
        // entered in the time input.
        Assert.All(Read(s => s.Slots.Where(x => x.Date >= start).ToList()), x => Assert.Equal(start.AddDays(-1).AddHours(17.5), x.SignInDeadline));
    }

    /// <summary>
    /// Waits until the day's item renders, then returns a fresh lookup rather than the element seen
    /// inside the wait.
    /// </summary>
    private static IElement Day(IRenderedComponent<Availability> page, DateTime date)
    {
        page.WaitForAssertion(() => Assert.NotNull(FindDay(page, date)));
        return FindDay(page, date)!;
    }

    private static void TapDay(IRenderedComponent<Availability> page, DateTime date)
    {
        Day(page, date);
        // The element is found again on the renderer's thread, as Ui.Tap does, so no render can
        // replace it before the click.
        page.InvokeAsync(() => FindDay(page, date)!.Click()).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Matches the .slot-date text produced by ToShortDateWithDayString; the first matching li
    /// wins.
    /// </summary>
    private static IElement? FindDay(IRenderedComponent<Availability> page, DateTime date) =>
        page.FindAll("li").FirstOrDefault(x => x.QuerySelector(".slot-date")?.TextContent == date.ToShortDateWithDayString());
}
