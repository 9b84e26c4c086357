/*
 * Renders the whole App at a chosen route to check routing outcomes. A signed-in account gets an
 * authorization or not-found message, and an anonymous visitor is redirected to the login route.
 */
using Bunit;
using MelbeVio.Client;
using MelbeVio.Client.Pages;

namespace MelbeVio.Tests;

public class RoutingTests : AppTest
{
    [Theory]
    [InlineData("/logbook", "You are not authorized to access this resource.")]
    [InlineData("/nowhere", "404 Not Found")]
    public void SignedInUserIsToldWhatCannotBeShown(string path, string text)
    {
        SignIn("driver");
        Navigation.NavigateTo(path);
        var app = Render<App>();
        app.WaitForAssertion(() => Assert.Contains(text, app.Markup));
    }

    [Fact]
    public void AnonymousUserIsSentToLogin()
    {
        SignIn(null);
        // Stubbing Authentication keeps the real login component out of the render, so the test
        // only inspects the resulting navigation URI.
        ComponentFactories.AddStub<Authentication>();
        Navigation.NavigateTo("/logbook");
        Render<App>();
        Assert.Equal("http://localhost/authentication/login", Navigation.Uri);
    }
}
