/*
 * Renders SideMenu for anonymous and signed-in accounts. It checks which links appear, that app
 * links close the menu, that dark mode is restored and then toggled, and that logout clears push
 * state. The browser side is observed through bUnit's recorded JSInterop invocations, and store
 * effects are checked through Read.
 */
using Bunit;
using MelbeVio.Client.Shared;
using MelbeVio.Shared;

namespace MelbeVio.Tests;

public class SideMenuTests : AppTest
{
    [Fact]
    public void SignedOutUserGetsTheLoginButton()
    {
        SignIn(null);
        var menu = Render<SideMenu>();
        Assert.Equal(["authentication/login"], menu.FindAll("a").Select(x => x.GetAttribute("href")));
    }

    [Theory]
    [InlineData("admin", "Sandra Meier", "users hangfire audit profile settings")]
    [InlineData("pilot.b", "Jonas Weber", "documents profile settings")]
    public void ShowsTheUserAndTheLinksTheirPoliciesAllow(string userName, string fullName, string links)
    {
        SignIn(userName);
        var menu = Render<SideMenu>();
        Assert.Equal(fullName, menu.Find(".profileBox").Text());
        // Links whose href is "#" are dropped, so the joined string lists only real targets in
        // markup order; for pilot.b that gives "documents profile settings".
        Assert.Equal(links, string.Join(' ', menu.FindAll("a[href]").Select(x => x.GetAttribute("href")).Where(x => x != "#")));
    }

    [Fact]
    public void AppLinksCloseTheMenu()
    {
        SignIn("pilot.a");
        var menu = Render<SideMenu>();
        menu.Find("a[href=settings]").Click();
        Assert.Single(JSInterop.Invocations["closeSideMenu"]);
    }

    [Fact]
    public void DarkModeIsReappliedAndSwitched()
    {
        SignIn("pilot.a");
        // Returning "true" for the saved DarkMode value is what makes the first toggleDarkMode
        // call pass true during render.
        JSInterop.Setup<string>("localStorage.getItem", "DarkMode").SetResult("true");
        var menu = Render<SideMenu>();
        menu.Find("#darkmodesidebar").Change(false);
        // Two calls are expected in order: true when the stored value is reapplied, then false
        // from the switch change.
        Assert.Equal([true, false], JSInterop.Invocations["toggleDarkMode"].Select(x => x.Arguments[0]));
        Assert.Equal("false", JSInterop.Invocations["localStorage.setItem"].Single(x => x.Arguments[0] as string == "DarkMode").Arguments[1]);
    }

    [Fact]
    public void LogoutDropsThePushSubscriptionAndSignsOut()
    {
        SignIn("pilot.a");
        var subscription = new PushSubscription { Url = "https://push.example/1", P256dh = "k", Auth = "a" };
        // The same subscription object is both stored and returned by the faked browser call
        // before logout is clicked.
        Store.Write(() => Store.PushSubscriptions.Add(new(User.Id, subscription)));
        JSInterop.Setup<bool>("window.webPushBlazor.hasPushSupport").SetResult(true);
        JSInterop.Setup<PushSubscription>("window.webPushBlazor.requestSubscription").SetResult(subscription);
        var menu = Render<SideMenu>();
        menu.Find("ion-icon[name=log-out-outline]").Click();
        Eventually(() => Assert.EndsWith("/authentication/logout", Navigation.Uri));
        Assert.Empty(Read(s => s.PushSubscriptions.ToList()));
        // Three localStorage keys must be removed, in exactly this order.
        Assert.Equal(["PushNotificationsEnabled", "PushNotificationsApproval", "PushNotificationCount"], JSInterop.Invocations["localStorage.removeItem"].Select(x => x.Arguments[0]));
    }
}
