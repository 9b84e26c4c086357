/*
 * Exercises the Details page for a pilot's slot registration requests as seen by desk and admin
 * accounts. A request is listed under its date, and approving one must turn it into a regular
 * registration.
 */
using Bunit;
using MelbeVio.Client;
using MelbeVio.Client.Pages.SlotRegistrationRequests;
using MelbeVio.Server;

namespace MelbeVio.Tests;

public class RequestTests : AppTest
{
    /// <summary>
    /// Computed once from DataStore.Today so that the expected date header and the slot lookup in
    /// the approval test refer to the same day.
    /// </summary>
    private static readonly DateTime Tomorrow = DataStore.Today.AddDays(1);

    [Fact]
    public void DeskSeesAPilotsRequestsByDate()
    {
        SignIn("desk");
        var page = Render<Details>(p => p.Add(x => x.PilotId, Store.FindAccount("pilot.b")!.Id));
        page.WaitForAssertion(() => Assert.Equal("Jonas Weber", page.Find(".section-title").TextContent));
        Assert.Equal(Tomorrow.ToShortDateWithDayString(), page.Find(".listview-title").TextContent);
        Assert.Equal("14:00", page.Find(".list-group-item").TextContent.Trim());
        Assert.Contains("text-danger", page.Find(".list-group-item ion-icon").ClassName);
    }

    [Fact]
    public void DeskApprovesASignInRequest()
    {
        SignIn("admin");
        var tim = Store.FindAccount("pilot.c")!.Id;
        var page = Render<Details>(p => p.Add(x => x.PilotId, tim));
        page.Tap("11:00");
        page.WaitForAssertion(() => Assert.Equal($"Tim would like to sign in on {Tomorrow.ToShortDateString()} at 11:00", page.Find(".modal-title").Text()));
        page.Tap("Approve");
        // Approval is checked through the store: some registration of pilot.c must no longer be a
        // request and must point to tomorrow's 11:00 slot. After that the page must report no open
        // requests.
        Eventually(() => Assert.Contains(Read(s => s.Registrations.Where(x => x.PilotId == tim).ToList()), x => !x.IsRequest && x.SlotId == Read(s => s.Slots.Single(y => y.Date == Tomorrow && y.Time.Hours == 11)).Id));
        page.WaitForAssertion(() => Assert.Contains("No open requests", page.Markup));
    }
}
