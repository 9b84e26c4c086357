/*
 * Uses a plain BunitContext with only ToastService registered, in order to time the toast. A
 * second message shown 1.5 s after the first must replace the text, and OnHide must fire once,
 * about three seconds after the second call.
 */
using System.Diagnostics;
using Bunit;
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Services;
using Microsoft.Extensions.DependencyInjection;

namespace MelbeVio.Tests;

public class ToastTests : BunitContext
{
    [Fact]
    public void EachToastReplacesTheMessageAndRestartsTheThreeSecondTimer()
    {
        Services.AddSingleton<ToastService>();
        var toasts = Services.GetRequiredService<ToastService>();
        var clock = Stopwatch.StartNew();
        var hiddenAt = new List<double>();
        toasts.OnHide += () => hiddenAt.Add(clock.Elapsed.TotalSeconds);
        var toast = Render<ToastComponent>();
        toast.InvokeAsync(() => toasts.ShowToast("Profile has been saved"));
        // Elapsed time is measured with a real Stopwatch, so the test waits with Thread.Sleep
        // instead of a fake clock.
        Thread.Sleep(1500);
        toast.InvokeAsync(() => toasts.ShowToast("Address has been saved"));
        var last = clock.Elapsed.TotalSeconds;
        Assert.Equal("Address has been saved", toast.Find(".toast-box.show .text").TextContent.Trim());
        Thread.Sleep(4500);
        Assert.Single(hiddenAt);
        // The value of last is taken right after the second call, so a hide about three seconds
        // later passes, and the 2.9 to 4.4 range allows for scheduling delay. A hide timed from
        // the first call would come near 1.5 s after last and fail.
        Assert.InRange(hiddenAt[0] - last, 2.9, 4.4);
    }
}
