/*
 * Checks the Logbook page: the days flown in the chosen month with each slot's outcome colour, and
 * the month's invoice downloaded from the header button as a PDF.
 */
using System.Text;
using Bunit;
using MelbeVio.Client;
using MelbeVio.Client.Pages;
using MelbeVio.Client.Shared;
using MelbeVio.Server;

namespace MelbeVio.Tests;

public class LogbookTests : AppTest
{
    private static readonly DateTime Yesterday = DataStore.Today.AddDays(-1);

    [Fact]
    public void ShowsTheFlownDaysOfAChosenMonth()
    {
        SignIn("pilot.a");
        var page = Render<Logbook>();
        // The month input takes the value in yyyy-MM form.
        page.Enter("input", Yesterday.ToString("yyyy-MM"));
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("li"), x => x.TextContent.Contains(Yesterday.ToShortDateWithDayString())));
        var day = page.FindAll("li").First(x => x.TextContent.Contains(Yesterday.ToShortDateWithDayString()));
        // Each time badge must carry exactly one of the two classes, or Single throws. Yesterday's
        // 09:00 is success and 11:00 is danger.
        Assert.Equal(["09:00 badge-success", "11:00 badge-danger"], day.QuerySelectorAll(".badge-slot-time")
            .Select(x => x.TextContent.Trim() + " " + x.ClassList.Single(c => c is "badge-success" or "badge-danger")));
    }

    [Fact]
    public void DownloadsTheMonthsInvoice()
    {
        SignIn("pilot.a");
        // Logbook is rendered beneath AppHeader so that its download button appears among the
        // header's right-hand buttons.
        var page = RenderBelow<AppHeader, Logbook>();
        page.Enter("input", Yesterday.ToString("yyyy-MM"));
        page.WaitForElement(".right .headerButton").Click();
        // The file name's month is not zero-padded.
        Eventually(() => Assert.StartsWith("%PDF", Encoding.ASCII.GetString(Downloads[$"Invoice_{Yesterday.Month}_{Yesterday.Year}.pdf"])));
    }
}
