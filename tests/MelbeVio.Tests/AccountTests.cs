/*
 * Signs pilot.a in through AppTest, renders the Account page and checks the claims it lists after
 * its button is clicked.
 */
using Bunit;
using MelbeVio.Client.Pages;

namespace MelbeVio.Tests;

public class AccountTests : AppTest
{
    [Fact]
    public void ShowsTheSignedInUsersClaims()
    {
        SignIn("pilot.a");
        var page = Render<Account>();
        page.Find("button").Click();
        // The wait is needed because the answer arrives asynchronously after the click.
        page.WaitForAssertion(() => Assert.Contains("pilot.a is authenticated.", page.Markup));
        Assert.Contains(page.FindAll("li"), x => x.TextContent == "role – LeadPilot");
        Assert.Contains("Surname: Brunner", page.Markup);
    }
}
