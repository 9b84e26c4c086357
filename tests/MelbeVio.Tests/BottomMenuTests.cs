/*
 * Checks which bottom-menu labels each seeded account sees and how the push-notification counter
 * is bumped. Both are read back from the rendered markup and from the recorded localStorage calls.
 */
using Bunit;
using MelbeVio.Client.Shared;

namespace MelbeVio.Tests;

public class BottomMenuTests : AppTest
{
    /// <summary>
    /// The text of every strong element is joined with single spaces, so the labels must match both
    /// as a set and in order.
    /// </summary>
    [Theory]
    [InlineData("driver", "Home Day Map")]
    [InlineData("pilot.a", "Home Day Logbook Availability")]
    [InlineData("desk", "Home Day Availability")]
    public void ShowsTheItemsTheUsersPoliciesAllow(string userName, string items)
    {
        SignIn(userName);
        var menu = Render<BottomMenu>();
        Assert.Equal(items, string.Join(' ', menu.FindAll("strong").Select(x => x.TextContent)));
    }

    [Fact]
    public async Task CountsIncomingPushNotifications()
    {
        SignIn("pilot.a");
        // The stored count is stubbed as "4", so a single update must write "5" back under the
        // same key.
        JSInterop.Setup<string>("localStorage.getItem", "PushNotificationCount").SetResult("4");
        var menu = Render<BottomMenu>();
        await menu.InvokeAsync(menu.Instance.UpdateNotificationCount);
        Assert.Equal("5", JSInterop.Invocations["localStorage.setItem"].Single(x => x.Arguments[0] as string == "PushNotificationCount").Arguments[1]);
    }
}
