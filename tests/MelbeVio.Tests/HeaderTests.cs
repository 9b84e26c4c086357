/*
 * Tests AppHeader and RightNavigationButton. It covers the toggle attributes for the side menu,
 * back navigation once AppState allows it, the mascot after repeated logo taps, and the action
 * button being swapped for a spinner while its task runs or after it fails.
 */
using Bunit;
using MelbeVio.Client.Services;
using MelbeVio.Client.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace MelbeVio.Tests;

public class HeaderTests : AppTest
{
    [Fact]
    public void MenuButtonOpensTheSideMenu()
    {
        SignIn("pilot.a");
        var header = Render<AppHeader>();
        Assert.Equal("offcanvas", header.Find(".left a").GetAttribute("data-bs-toggle"));
        Assert.Equal("#sidebarPanel", header.Find(".left a").GetAttribute("data-bs-target"));
    }

    [Fact]
    public void BackArrowReturnsToThePreviousPage()
    {
        SignIn("desk");
        var appState = Services.GetRequiredService<AppState>();
        var header = Render<AppHeader>();
        Navigation.NavigateTo("/day");
        Navigation.NavigateTo("/slots/1");
        // GoBackEnabled is set inside InvokeAsync so that the header re-renders on the renderer's
        // dispatcher before the back arrow is looked up.
        header.InvokeAsync(() => appState.GoBackEnabled = true);
        header.Find(".left .headerButton ion-icon[name=arrow-back]").Click();
        // Going back lands on /day, the page visited before /slots/1.
        Assert.Equal("http://localhost/day", Navigation.Uri);
    }

    [Fact]
    public void SevenTapsOnTheLogoShowTheMascot()
    {
        SignIn("pilot.a");
        var header = Render<AppHeader>();
        // The logo is clicked exactly seven times before the image is checked.
        for (var i = 0; i < 7; i++)
        {
            header.Find(".center").Click();
        }
        Assert.NotNull(header.Find(".easterEgg-container img[src='/images/mascot.gif']"));
    }

    [Fact]
    public void ActionButtonShowsASpinnerInsteadOfItselfWhileItsActionRuns()
    {
        SignIn("pilot.a");
        var running = new TaskCompletionSource();
        var clicks = 0;
        // The action returns a task that is still pending, held open by the TaskCompletionSource
        // until the test completes it.
        var button = Render<RightNavigationButton>(p => p.Add(x => x.Icon, "document-outline").Add(x => x.OnClickFunction, () => { clicks++; return running.Task; }));
        button.Find(".headerButton").Click();
        // While the task runs, the button element is gone and only the spinner is rendered.
        Assert.Empty(button.FindAll(".headerButton"));
        Assert.NotEmpty(button.FindAll(".spinner"));
        // Completing the task on the dispatcher brings the button back. The click count of 1 shows
        // the action ran once.
        button.InvokeAsync(running.SetResult);
        button.WaitForAssertion(() => Assert.NotNull(button.Find(".headerButton")));
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void ActionButtonComesBackWhenItsActionFails()
    {
        SignIn("pilot.a");
        var button = Render<RightNavigationButton>(p => p.Add(x => x.OnClickFunction, () => Task.FromException(new InvalidOperationException())));
        // The faulted task surfaces as an exception from Click, yet the button is rendered again
        // afterwards.
        Assert.Throws<InvalidOperationException>(() => button.Find(".headerButton").Click());
        Assert.NotNull(button.Find(".headerButton"));
    }
}
