/*
 * Covers the Settings page switches for push notifications and Google Calendar sync. Browser push
 * calls are faked with bUnit JSInterop setups, and calendar lists are seeded into
 * Store.LinkedCalendars before rendering. Each switch is verified by reading back the
 * subscriptions or calendar settings held in the store.
 */
using Bunit;
using MelbeVio.Client.Pages;
using MelbeVio.Shared;
using MelbeVio.Shared.Google;

namespace MelbeVio.Tests;

public class SettingsTests : AppTest
{
    [Fact]
    public void TurnsPushNotificationsOnAndOff()
    {
        SignIn("pilot.a");
        JSInterop.Setup<bool>("window.webPushBlazor.hasPushSupport").SetResult(true);
        JSInterop.Setup<PushSubscription>("window.webPushBlazor.requestSubscription").SetResult(new() { Url = "https://push.example/1", P256dh = "k", Auth = "a" });
        var page = Render<Settings>();
        page.Enter("#push-notifications", true);
        // Turning the switch on must leave exactly one subscription for the user, carrying the URL
        // returned by the faked requestSubscription call.
        Eventually(() => Assert.Equal(["https://push.example/1"], Read(s => s.PushSubscriptions.Where(x => x.UserId == User.Id).Select(x => x.Subscription.Url).ToList())));
        page.Enter("#push-notifications", false);
        Eventually(() =>
        {
            // Switching off must clear every stored subscription and call disablePermission once.
            // It must also write the enabled flag twice, first "true" and then "false".
            Assert.Empty(Read(s => s.PushSubscriptions.ToList()));
            Assert.Single(JSInterop.Invocations["window.webPushBlazor.disablePermission"]);
            Assert.Equal(["true", "false"], JSInterop.Invocations["localStorage.setItem"].Where(x => x.Arguments[0] as string == "PushNotificationsEnabled").Select(x => x.Arguments[1]));
        });
    }

    [Fact]
    public void OffersToConnectGoogleCalendar()
    {
        SignIn("pilot.b");
        var page = Render<Settings>();
        // For pilot.b the page shows a Connect link to the calendar-consent route, and that link
        // carries a state query.
        page.WaitForAssertion(() => Assert.StartsWith("/calendar-consent?state=", page.Find("a.btn").GetAttribute("href")));
        Assert.Equal("Connect", page.Find("a.btn").TextContent);
    }

    [Fact]
    public void SwitchesSyncWithAChosenCalendar()
    {
        SignIn("pilot.a");
        Store.Write(() => Store.LinkedCalendars[User.Id] = [new Calendar { Id = "c1", Summary = "Work" }, new Calendar { Id = "c2", Summary = "Flights" }]);
        var page = Render<Settings>();
        // The calendar is chosen before sync is switched on, so the stored setting takes the
        // summary of c2, "Flights", as its name.
        page.Enter("select", "c2");
        page.Enter("#google-sync", true);
        Eventually(() => Assert.Equal("Flights", Read(s => s.CalendarSettings[User.Id].Name)));
        page.WaitForAssertion(() => Assert.Equal("FlyApp is syncing with your 'Flights' Google Calendar.", page.Find("footer").TextContent));
        page.Enter("#google-sync", false);
        // Turning sync off must remove the user's calendar settings entirely, leaving the store's
        // collection empty.
        Eventually(() => Assert.Empty(Read(s => s.CalendarSettings.ToList())));
    }
}
