/*
 * Opens the admin user Details page for the pilot.b account and checks how it shows and edits that
 * user. Open signs in as admin and renders the page with the account id parsed to a Guid. Each
 * test then acts on one control and reads the Jonas record back from the store.
 */
using Bunit;
using MelbeVio.Client.Pages.Users;
using MelbeVio.Server;

namespace MelbeVio.Tests;

public class UserDetailsTests : AppTest
{
    /// <summary>
    /// Re-read from the store on each access instead of being cached, so it reflects changes made
    /// by the page.
    /// </summary>
    private Account Jonas => Store.FindAccount("pilot.b")!;

    [Fact]
    public void ShowsTheUser()
    {
        var page = Open();
        page.WaitForAssertion(() => Assert.Equal("Jonas Weber", page.Find(".name").TextContent));
        Assert.Equal("Pilot", page.Find(".subtext").TextContent);
        // The phone number and e-mail each appear twice in the expected cell order, and the whole
        // sequence must match exactly.
        Assert.Equal(["+41 79 100 00 05", "jonas@example.com", "B", "+41 79 100 00 05", "jonas@example.com", "Male", "Dorfstrasse 8", "3803", "Beatenberg", "Switzerland"],
            page.FindAll("td").Select(x => x.TextContent));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LocksOrUnlocksTheUser(bool locked)
    {
        // The starting lock state is set before opening, so a single click on the switch must flip
        // it in either direction.
        Store.Write(() => Jonas.User.IsLockedOut = locked);
        var page = Open();
        page.WaitForElement("#blockUserSwitch").Click();
        Eventually(() => Assert.Equal(!locked, Read(s => Jonas.User.IsLockedOut)));
    }

    [Fact]
    public void EmailsTheUser()
    {
        var page = Open();
        page.WaitForAssertion(() => Assert.Equal("mailto:jonas@example.com", page.Find("a[href^=mailto]").GetAttribute("href")));
    }

    [Fact]
    public void DeletesTheUser()
    {
        var page = Open();
        page.Tap("Delete user");
        // Delete user is tapped and then Delete. After that the page must navigate to the users
        // list, and the account must be gone from the store.
        page.Tap("Delete");
        Eventually(() => Assert.EndsWith("/users", Navigation.Uri));
        Assert.Null(Store.FindAccount("pilot.b"));
    }

    [Fact]
    public void SetsThePilotsCategory()
    {
        var page = Open();
        page.Enter("select", "A");
        Eventually(() => Assert.Equal("A", Read(s => Jonas.User.Category)));
    }

    [Fact]
    public void SetsTheMainRole()
    {
        var page = Open();
        page.Enter("#Desk", "Desk");
        // Choosing Desk as the main role must replace Pilot, leaving Desk as the only role.
        Eventually(() => Assert.Equal(["Desk"], Read(s => Jonas.User.Roles.ToList())));
    }

    [Fact]
    public void TogglesExtraRoles()
    {
        var page = Open();
        page.Enter("#LeadPilot", true);
        page.Enter("#Admin", true);
        // The roles are sorted before comparing, so the order after two additions is not asserted.
        // Removing LeadPilot must then leave Pilot and Admin in that stored order.
        Eventually(() => Assert.Equal(["Admin", "LeadPilot", "Pilot"], Read(s => Jonas.User.Roles.Order().ToList())));
        page.Enter("#LeadPilot", false);
        Eventually(() => Assert.Equal(["Pilot", "Admin"], Read(s => Jonas.User.Roles.ToList())));
    }

    private IRenderedComponent<Details> Open()
    {
        SignIn("admin");
        // The page takes a Guid id while the account holds its id as a string, so the id is parsed
        // here.
        return Render<Details>(p => p.Add(x => x.Id, Guid.Parse(Jonas.Id)));
    }
}
