/*
 * Exercises the Day page, the day's tag list and the desk actions in the header against the seeded
 * store. The areas covered are the date remembered under "selectedDate_Day" in localStorage,
 * route-given dates, adding and removing tags, setting every slot's status, choosing the lead
 * pilot, and signing a pilot into a slot. Each test signs in as a seeded account, drives the UI
 * and then checks both the markup and the store as read back through Read. Changes reach the store
 * only after the component's request finishes, so store checks go through Eventually and markup
 * checks through WaitForAssertion.
 */
using Bunit;
using MelbeVio.Client;
using MelbeVio.Client.Components;
using MelbeVio.Client.Pages;
using MelbeVio.Client.Shared;
using MelbeVio.Server;
using MelbeVio.Shared;

namespace MelbeVio.Tests;

public class DayTests : AppTest
{
    /// <summary>
    /// Taken from DataStore so that the dates built here match the ones the seeded slots use.
    /// </summary>
    private static readonly DateTime Today = DataStore.Today;

    [Fact]
    public void RestoresTheStoredDayAndStoresTheNextOne()
    {
        SignIn("pilot.a");
        // The stored value is a JSON-quoted date-time string. It is set two days ahead, so the
        // input showing that date proves the stored day won over today.
        JSInterop.Setup<string>("localStorage.getItem", "selectedDate_Day").SetResult($"\"{Today.AddDays(2):yyyy-MM-dd}T00:00:00\"");
        var day = Render<Day>();
        day.WaitForAssertion(() => Assert.Equal($"{Today.AddDays(2):yyyy-MM-dd}", day.Find("input[type=date]").GetAttribute("value")));
        // The forward chevron moves one day on, to today plus three. That day's seeded slots are
        // 09:00 and 14:00, and the new date must be written back under the same key.
        day.InvokeAsync(() => day.Find("ion-icon[name=chevron-forward-outline]").Click());
        day.WaitForAssertion(() => Assert.Equal(["09:00", "14:00"], day.FindAll(".slot-time").Select(x => x.TextContent)));
        Assert.Contains(JSInterop.Invocations["localStorage.setItem"], x => x.Arguments[0] as string == "selectedDate_Day"
            && ((string)x.Arguments[1]!).StartsWith($"\"{Today.AddDays(3):yyyy-MM-dd}"));
    }

    [Fact]
    public void DayLinkWithoutADateShowsTheStoredDayWithTheDesksActions()
    {
        SignIn("desk");
        // The getItem result is left unset here, so the stored date can only answer after the
        // later navigation to /day. Meanwhile the route's date is shown.
        var stored = JSInterop.Setup<string>("localStorage.getItem", "selectedDate_Day");
        Navigation.NavigateTo($"/day/{Today.AddDays(-1):yyyy-MM-dd}");
        var app = Render<App>();
        app.WaitForAssertion(() => Assert.Equal($"{Today.AddDays(-1):yyyy-MM-dd}", app.Find("input[type=date]").GetAttribute("value")));
        // Navigating to /day, which carries no date, makes the page fall back to the stored date.
        // The pending read is then answered with today.
        app.InvokeAsync(() => Navigation.NavigateTo("/day"));
        stored.SetResult($"\"{Today:yyyy-MM-dd}T00:00:00\"");
        app.WaitForAssertion(() => Assert.Equal($"{Today:yyyy-MM-dd}", app.Find("input[type=date]").GetAttribute("value")));
        // The dropdown text is the desk's three action labels run together, which proves the
        // header shows the desk's actions.
        app.WaitForAssertion(() => Assert.Equal("Update Slot Statuses Set Lead Pilot Update Pilots", app.Find(".appHeader .dropdown-menu").Text()));
    }

    [Fact]
    public void ShowsTheDaysTags()
    {
        SignIn("driver");
        var tags = Render<TagList>(p => p.Add(x => x.Date, Today.AddDays(2)));
        tags.WaitForAssertion(() => Assert.Equal("School group", tags.Find(".badge-tag").TextContent));
    }

    [Fact]
    public void HidesTheTagsWhenTheDateGoesAway()
    {
        SignIn("desk");
        var tags = Render<TagList>(p => p.Add(x => x.Date, Today));
        tags.WaitForAssertion(() => Assert.NotEmpty(tags.FindAll(".badge-tag")));
        // Re-rendering with a null Date must drop the badges at once, with no wait.
        tags.Render(p => p.Add(x => x.Date, (DateTime?)null));
        Assert.Empty(tags.FindAll(".badge-tag"));
    }

    [Fact]
    public void DeskAddsATag()
    {
        SignIn("desk");
        var tags = Render<TagList>(p => p.Add(x => x.Date, Today));
        tags.WaitForElement("ion-icon[name=add-outline]").Click();
        tags.Find("#tag").Change("Rain");
        tags.Tap("Add Tag", "Add tag");
        // The new tag must land on every slot of today, not just one of them.
        Eventually(() => Assert.All(SlotsOf(Today), x => Assert.Contains("Rain", x.Tags.Select(t => t.Name))));
        // Empty badge texts are filtered out. The existing "Windy" stays first and the new tag
        // follows it.
        tags.WaitForAssertion(() => Assert.Equal(["Windy", "Rain"], tags.FindAll(".badge-tag").Select(x => x.TextContent).Where(x => x != "")));
    }

    [Fact]
    public void RemovesATagOnClick()
    {
        SignIn("desk");
        var tags = Render<TagList>(p => p.Add(x => x.Date, Today));
        // Tapping the badge removes it. Afterwards each of today's slots has no tags at all, so
        // "Windy" was today's only tag.
        tags.Tap("Windy");
        Eventually(() => Assert.All(SlotsOf(Today), x => Assert.Empty(x.Tags)));
        tags.WaitForAssertion(() => Assert.DoesNotContain("Windy", tags.Markup));
    }

    [Fact]
    public void DeskSetsTheStatusOfAllSlots()
    {
        SignIn("desk");
        // Day is rendered beneath AppHeader so that the header's desk actions are present.
        // SelectedDate is passed as a nullable DateTime.
        var page = RenderBelow<AppHeader, Day>(("SelectedDate", (DateTime?)Today));
        page.Tap("Update Slot Statuses");
        page.Tap("Bad weather", "Set status for all slots to:");
        // Registrations marked OnRequest are excluded. Only the others must switch to BadWeather.
        Eventually(() => Assert.All(RegistrationsOf(Today).Where(x => !x.OnRequest), x => Assert.Equal(SlotStatus.BadWeather, x.Status)));
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("li .badge-indicator.badge-success").Count));
    }

    [Fact]
    public void DeskSetsTheLeadPilot()
    {
        SignIn("admin");
        var jonas = Store.FindAccount("pilot.b")!;
        // pilot.b gets the LeadPilot role before rendering, while the select still starts on
        // pilot.a's id.
        Store.Write(() => jonas.User.Roles.Add("LeadPilot"));
        var page = RenderBelow<AppHeader, Day>(("SelectedDate", (DateTime?)Today));
        page.Tap("Set Lead Pilot");
        page.WaitForAssertion(() => Assert.Equal(Store.FindAccount("pilot.a")!.Id, page.Find("select#pilot").GetAttribute("value")));
        page.Enter("select#pilot", jonas.Id);
        // LeadPilots is keyed by date, so the choice is stored for today only.
        Eventually(() => Assert.Equal(jonas.Id, Read(s => s.LeadPilots[Today])));
    }

    [Fact]
    public void DeskSignsAPilotIntoASlot()
    {
        SignIn("desk");
        var tim = Store.FindAccount("pilot.c")!;
        var slot = SlotsOf(Today).Single(x => x.Time.Hours == 11);
        var page = RenderBelow<AppHeader, Day>(("SelectedDate", (DateTime?)Today));
        page.Tap("Update Pilots");
        page.Enter("select#pilot", tim.Id, 1);
        // Once picked, pilot.c is shown as "On request" until it is signed into a slot.
        page.WaitForAssertion(() => Assert.Equal("On request", page.Find(".badge-onrequest").TextContent));
        // The checkbox id ends in the slot id, so ticking it targets the 11:00 slot.
        page.Enter($"#signed-in-{slot.Id}", true);
        Eventually(() => Assert.Contains(RegistrationsOf(Today), x => x.PilotId == tim.Id && x.SlotId == slot.Id));
    }

    [Fact]
    public void DeskIsToldWhenASignInIsRefusedAndSeesTheStoredOnes()
    {
        SignIn("desk");
        var toasts = Toasts();
        var tim = Store.FindAccount("pilot.c")!;
        var slot = SlotsOf(Today).Single(x => x.Time.Hours == 11);
        var page = RenderBelow<AppHeader, Day>(("SelectedDate", (DateTime?)Today));
        page.Tap("Update Pilots");
        page.Enter("select#pilot", tim.Id, 1);
        page.WaitForElement($"#signed-in-{slot.Id}");
        // Tim's account is removed meanwhile.
        Store.Write(() => Store.Accounts.Remove(tim));
        // The account was removed after the form loaded, so this sign-in is refused.
        page.Enter($"#signed-in-{slot.Id}", true);
        // The refusal shows exactly one toast with this message.
        page.WaitForAssertion(() => Assert.Equal(["Failed to update the pilot's slot."], toasts));
        // Two requests for pilot.c's registrations are expected: the one made when the pilot was
        // picked, and one more after the refusal to re-read what is stored.
        Eventually(() => Assert.Equal(2, Requests.Count(x => x.StartsWith($"GET /api/slotregistrations?pilotId={tim.Id}"))));
    }

    /// <summary>
    /// Reads today's slots through Read, which copies them into a list.
    /// </summary>
    private List<Slot> SlotsOf(DateTime date) => Read(s => s.Slots.Where(x => x.Date == date).ToList());

    /// <summary>
    /// Joins each registration to its slot by SlotId. Single throws if a registration points at no
    /// slot or at more than one.
    /// </summary>
    private List<SlotRegistration> RegistrationsOf(DateTime date) =>
        Read(s => s.Registrations.Where(x => s.Slots.Single(y => y.Id == x.SlotId).Date == date).ToList());
}
