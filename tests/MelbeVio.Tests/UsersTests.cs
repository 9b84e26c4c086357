/*
 * Checks the admin users list and the create form. The list groups accounts under letter headers,
 * filters on typed input, links each entry to its page and shows a create button. The create test
 * fills in the form and reads the new account back from the store by e-mail.
 */
using Bunit;
using MelbeVio.Client.Pages.Users;
using MelbeVio.Client.Services;
using MelbeVio.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace MelbeVio.Tests;

public class UsersTests : AppTest
{
    [Fact]
    public void ListsUsersByFirstLetter()
    {
        SignIn("admin");
        var page = Render<Users>();
        page.WaitForAssertion(() => Assert.Equal(6, page.FindAll("li").Count));
        // For each group, every name must start with the text of the element just before the list,
        // which is that group's letter header.
        Assert.All(page.FindAll("ul.media"), x => Assert.All(x.QuerySelectorAll(".in"), name => Assert.StartsWith(x.PreviousElementSibling!.TextContent, name.TextContent)));
        // There are as many headers as users, so in this data each letter group holds exactly one
        // user.
        Assert.Equal(6, page.FindAll(".listview-title").Count);
    }

    [Fact]
    public void SearchesByFullName()
    {
        SignIn("admin");
        var page = Render<Users>();
        // The capitalised input "BRUN" still has to match, so the search must ignore case.
        page.WaitForElement("input").Input("BRUN");
        page.WaitForAssertion(() => Assert.Equal(["Nina Brunner"], page.FindAll(".in").Select(x => x.TextContent)));
    }

    [Fact]
    public void LinksEachUserToItsPage()
    {
        SignIn("admin");
        var page = Render<Users>();
        page.WaitForAssertion(() => Assert.Equal($"/users/{Store.FindAccount("pilot.c")!.Id}", page.FindAll("a.item").Single(x => x.TextContent.Contains("Tim Huber")).GetAttribute("href")));
    }

    [Fact]
    public void AdminGetsTheCreateButton()
    {
        SignIn("admin");
        var page = Render<Users>();
        page.WaitForAssertion(() => Assert.Equal("/users/create", page.Find("a.fab").GetAttribute("href")));
    }

    [Fact]
    public void AdminCreatesAPilot()
    {
        SignIn("admin");
        var page = Render<Create>();
        page.Enter("#Pilot", "Pilot");
        // The create page must enable back navigation through AppState.
        Assert.True(Services.GetRequiredService<AppState>().GoBackEnabled);
        page.Enter("#email", "eva@example.com");
        page.Enter("#firstname", "Eva");
        page.Enter("#lastname", "Graf");
        // Wrapping the change in WaitForAssertion retries it until the first select is present.
        page.WaitForAssertion(() => page.FindAll("select")[0].Change("B"));
        page.FindAll("select")[1].Change("Female");
        page.Submit("#email");
        Eventually(() => Assert.EndsWith("/users", Navigation.Uri));
        // Assert.Equivalent compares only the listed members, so the other fields of the new user
        // are not checked.
        Assert.Equivalent(new { FullName = "Eva Graf", Category = "B", Gender = Gender.Female, Roles = new[] { "Pilot" } }, Store.FindAccount("eva@example.com")!.User);
    }
}
