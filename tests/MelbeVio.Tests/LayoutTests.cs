/*
 * Tests MainLayout and list reloading. It covers the onboarding wizard saving each valid step and
 * then closing, the BETA ribbon for beta users, lists reloading on AppState.DataChanged, and lists
 * keeping their rows when every reload is refused.
 */
using Bunit;
using MelbeVio.Client.Components;
using MelbeVio.Client.Services;
using MelbeVio.Client.Shared;
using MelbeVio.Server;
using MelbeVio.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace MelbeVio.Tests;

public class LayoutTests : AppTest
{
    [Fact]
    public void OnboardingSavesEachValidStepThenCloses()
    {
        SignIn("pilot.c");
        var layout = Render<MainLayout>(p => p.Add(x => x.Body, "page"));
        // The wizard shows the stored address once it has loaded; only then is the form the user's.
        layout.WaitForAssertion(() => Assert.Equal("Switzerland", layout.Find("#onBoardingOverlay #country").GetAttribute("value")));
        // Submitting the address step while it is empty must send no PUT.
        layout.Submit("#street");
        Assert.DoesNotContain("PUT /api/users/address", Requests);
        layout.Enter("#street", "Dorfweg 4");
        layout.Enter("#zip", "3800");
        layout.Enter("#city", "Matten");
        // With street, zip and city filled, the address step is submitted and the phone step
        // follows.
        layout.Submit("#street");
        layout.Enter("#phoneNumber", "+41 79 100 00 06");
        layout.Enter("#onBoardingOverlay select", "Male");
        layout.Submit("#phoneNumber");
        // After the last step the overlay is removed.
        layout.WaitForAssertion(() => Assert.Empty(layout.FindAll("#onBoardingOverlay")));
        // City, phone and gender are read back from the store in one tuple.
        Assert.Equal(("Matten", "+41 79 100 00 06", Gender.Male), Read(s => (User.User.Address!.City, User.User.PhoneNumber, User.User.Gender)));
    }

    [Theory]
    [InlineData("pilot.b", 1)]
    [InlineData("pilot.a", 0)]
    public void BetaUsersSeeTheRibbon(string userName, int ribbons)
    {
        SignIn(userName);
        var layout = Render<MainLayout>(p => p.Add(x => x.Body, "page"));
        // Only .cr elements whose text is "BETA" are counted. pilot.b gets one, pilot.a none.
        Assert.Equal(ribbons, layout.FindAll(".cr").Count(x => x.TextContent == "BETA"));
    }

    [Fact]
    public void ListsReloadWhenDataChanged()
    {
        SignIn("driver");
        var list = Render<SlotList>(p => p.Add(x => x.Date, DataStore.Today));
        list.WaitForAssertion(() => Assert.Equal(3, list.FindAll(".slot-time").Count));
        // The slot is added straight into the store, so nothing notifies the list until
        // DataChanged is raised.
        Store.Write(() => Store.Slots.Add(new Slot(TimeSpan.FromHours(16)) { Id = Guid.NewGuid(), Date = DataStore.Today }));
        list.InvokeAsync(Services.GetRequiredService<AppState>().DataChanged);
        // The new 16:00 slot appears last after the reload.
        list.WaitForAssertion(() => Assert.Equal("16:00", list.FindAll(".slot-time").Last().TextContent));
    }

    [Fact]
    public void ListsKeepTheirRowsWhenAReloadFails()
    {
        SignIn("desk");
        var slotId = Read(s => s.Slots.First(x => x.Date == DataStore.Today).Id);
        // Five list components are rendered in one fragment, each with its own sequence numbers.
        var lists = Render(builder =>
        {
            builder.OpenComponent<SlotList>(0);
            builder.AddComponentParameter(1, "Date", (DateTime?)DataStore.Today);
            builder.CloseComponent();
            builder.OpenComponent<PilotList>(2);
            builder.AddComponentParameter(3, "SlotId", slotId);
            builder.CloseComponent();
            builder.OpenComponent<TomorrowsPilots>(4);
            builder.CloseComponent();
            builder.OpenComponent<OpenTasks>(5);
            builder.CloseComponent();
            builder.OpenComponent<BookingList>(6);
            builder.AddComponentParameter(7, "SlotId", slotId);
            builder.CloseComponent();
        });
        // Waits until every spinner is gone, so that the markup snapshot holds the loaded rows.
        lists.WaitForAssertion(() => Assert.Empty(lists.FindAll(".spinner")));
        var (markup, requests) = (lists.Markup, Requests.Count);
        // The desk's account is removed meanwhile, so every reload is refused. Raised from the test's own
        // thread, as the hub does, so xunit fails the test if a handler lets the error escape.
        Store.Write(() => Store.Accounts.Remove(User));
        Services.GetRequiredService<AppState>().DataChanged();
        // Five more requests are expected, one reload per list.
        Eventually(() => Assert.Equal(requests + 5, Requests.Count));
        // The pause gives the refused responses time to reach the components before the markup is
        // compared.
        Thread.Sleep(300);
        // Identical markup shows that each list kept its rows and showed no error in their place.
        Assert.Equal(markup, lists.Markup);
    }
}
