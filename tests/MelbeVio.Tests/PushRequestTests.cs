/*
 * Tests the component that asks for push-notification consent. Browser push support and the
 * subscription result are faked through bUnit JSInterop. Answering Yes must store the subscription
 * for the signed-in user and write two localStorage keys in a fixed order.
 */
using Bunit;
using MelbeVio.Client.Components;
using MelbeVio.Shared;

namespace MelbeVio.Tests;

public class PushRequestTests : AppTest
{
    [Fact]
    public void AsksForPushNotificationsAndSubscribesOnYes()
    {
        SignIn("pilot.a");
        JSInterop.Setup<bool>("window.webPushBlazor.hasPushSupport").SetResult(true);
        JSInterop.Setup<PushSubscription>("window.webPushBlazor.requestSubscription").SetResult(new() { Url = "https://push.example/2", P256dh = "k", Auth = "a" });
        var request = Render<PushNotificationRequest>();
        // The eight-second timeout allows for the modal being shown some time after render, which
        // is longer than bUnit's default wait.
        request.WaitForAssertion(() => Assert.NotEmpty(JSInterop.Invocations["modalShow"]), TimeSpan.FromSeconds(8));
        request.Tap("Yes", "Do you want to receive push notifications?");
        Eventually(() =>
        {
            Assert.Equal("https://push.example/2", Read(s => s.PushSubscriptions.Single(x => x.UserId == User.Id).Subscription.Url));
            Assert.Equal(["PushNotificationsApproval", "PushNotificationsEnabled"], JSInterop.Invocations["localStorage.setItem"].Select(x => x.Arguments[0]));
        });
    }
}
