/*
 * Tests AppState against bUnit's fake NavigationManager, without the full client setup that
 * AppTest builds. Only ToastService and AppState are registered. Both services are resolved once
 * in the constructor, so each test drives the same instances.
 */
using Bunit;
using MelbeVio.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace MelbeVio.Tests;

public class AppStateTests : BunitContext
{
    private readonly AppState _appState;
    private readonly NavigationManager _navigation;

    public AppStateTests()
    {
        // Loose mode answers any JS call that has no handler with a default value instead of
        // throwing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddSingleton<ToastService>();
        Services.AddSingleton<AppState>();
        _appState = Services.GetRequiredService<AppState>();
        _navigation = Services.GetRequiredService<NavigationManager>();
    }

    [Fact]
    public void OnlyANewUrlClearsTheHeaderActionsAndBackArrow()
    {
        _navigation.NavigateTo("/day");
        _appState.AddRightNavigationItem(new RightNavigationActionItem());
        _appState.GoBackEnabled = true;
        // Going to the same URL again must keep the action and the back arrow. Only the move to
        // /logbook below resets them.
        _navigation.NavigateTo("/day");
        Assert.Single(_appState.RightNavigationItems);
        Assert.True(_appState.GoBackEnabled);
        _navigation.NavigateTo("/logbook");
        Assert.Empty(_appState.RightNavigationItems);
        Assert.False(_appState.GoBackEnabled);
    }

    [Fact]
    public void NavigateBackWalksTheHistoryThenFallsBackToHome()
    {
        _navigation.NavigateTo("/day");
        _navigation.NavigateTo("/slots/1");
        _navigation.NavigateTo("/bookings/2");
        // Three pages deep, each call steps back one page. The third call, made from /day, lands
        // on the root.
        _appState.NavigateBack();
        Assert.Equal("http://localhost/slots/1", _navigation.Uri);
        _appState.NavigateBack();
        Assert.Equal("http://localhost/day", _navigation.Uri);
        _appState.NavigateBack();
        Assert.Equal("http://localhost/", _navigation.Uri);
    }
}
