/*
 * Drives the Profile page through bUnit after a SignIn call and checks both what it renders and
 * what reaches the shared store. Store.Write seeds data before rendering, and Read pulls values
 * back out for the final assertions. Tests that expect a toast use RenderBelow to render the page
 * beneath ToastComponent, because the confirmation text is read from the toast box and not from
 * the page.
 */
using Bunit;
using MelbeVio.Client;
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace MelbeVio.Tests;

public class ProfileTests : AppTest
{
    [Fact]
    public void ShowsOwnAvatar()
    {
        SignIn("pilot.a");
        // The avatar is seeded after sign-in but before Render, so the image source has to come
        // from the stored user record.
        Store.Write(() => User.User.Avatar = "/images/nina.png");
        var page = Render<Profile>();
        page.WaitForAssertion(() => Assert.Equal("/images/nina.png", page.Find(".section.text-center img").GetAttribute("src")));
    }

    [Fact]
    public void SavesTheProfile()
    {
        SignIn("pilot.a");
        var page = RenderBelow<ToastComponent, Profile>();
        page.Enter("#firstname", "Nine");
        page.Enter("#phonenumber", "+41 79 999 99 99");
        // Submitting from the phone field must save the first name as well, since the final Read
        // expects both values stored together.
        page.Submit("#phonenumber");
        page.WaitForAssertion(() => Assert.Equal("Profile has been saved", page.Find(".toast-box.show .text").TextContent.Trim()));
        Assert.Equal(("Nine", "+41 79 999 99 99"), Read(s => (User.User.FirstName, User.User.PhoneNumber)));
    }

    [Fact]
    public void SendsTheVerificationEmail()
    {
        SignIn("pilot.b");
        var page = RenderBelow<ToastComponent, Profile>();
        page.Tap("Verifizierungs-E-Mail senden");
        page.WaitForAssertion(() => Assert.Equal("Confirmation e-mail was sent to your address", page.Find(".toast-box.show .text").TextContent.Trim()));
        Assert.Contains("GET /api/users/sendverificationemail", Requests);
    }

    [Fact]
    public void SavesTheAddress()
    {
        SignIn("pilot.b");
        var page = RenderBelow<ToastComponent, Profile>();
        page.Enter("#street", "Seeweg 2");
        page.Submit("#street");
        page.WaitForAssertion(() => Assert.Equal("Address has been saved", page.Find(".toast-box.show .text").TextContent.Trim()));
        // Only the street is entered, so the assertion also requires that saving leaves the
        // existing city of pilot.b unchanged.
        Assert.Equal(("Seeweg 2", "Beatenberg"), Read(s => (User.User.Address!.Street, User.User.Address.City)));
    }

    /// <summary>
    /// With the correct current password the stored password becomes "secret". With a wrong one the
    /// failure toast appears and the stored password stays "pilot".
    /// </summary>
    [Theory]
    [InlineData("pilot", "Your password has been changed.", "secret")]
    [InlineData("wrong", "Failed to change password.", "pilot")]
    public void ChangesThePassword(string current, string toast, string stored)
    {
        SignIn("pilot.a");
        var page = RenderBelow<ToastComponent, Profile>();
        page.Enter("#oldPassword", current);
        page.Enter("#newPassword", "secret");
        page.Enter("#confirmPassword", "secret");
        page.Submit("#oldPassword");
        page.WaitForAssertion(() => Assert.Equal(toast, page.Find(".toast-box.show .text").TextContent.Trim()));
        Assert.Equal(stored, Read(s => User.Password));
    }

    [Fact]
    public void ShowsAppInfo()
    {
        SignIn("driver");
        // The version info comes from the same service container the page uses, so the footer text
        // and commit link are checked against the registered build number and hash, not against
        // fixed strings.
        var info = Services.GetRequiredService<AppVersionInfo>();
        var page = Render<Profile>();
        page.WaitForAssertion(() => Assert.Contains($"Production {info.BuildNumber} - Commit {info.GitHash}", page.Find(".copyright").Text()));
        Assert.EndsWith("/commit/" + info.GitHash, page.Find(".copyright a[target=_blank]").GetAttribute("href"));
    }
}
