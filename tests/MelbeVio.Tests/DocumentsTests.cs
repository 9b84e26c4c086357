/*
 * Checks the Documents page: documents are grouped by year with the newest year first and sorted
 * ordinally within each year, and tapping an invoice downloads a PDF named by month and year.
 */
using System.Text;
using Bunit;
using MelbeVio.Client.Pages;
using MelbeVio.Server;
using MelbeVio.Shared;

namespace MelbeVio.Tests;

public class DocumentsTests : AppTest
{
    private static readonly DateTime Today = DataStore.Today;

    [Fact]
    public void ListsDocumentsByYearNewestFirstSortedByName()
    {
        SignIn("pilot.a");
        // A completed registration one year back creates a second year group. Today's registration
        // is also completed, so the current year has a document too.
        var lastYear = new Slot(TimeSpan.FromHours(9)) { Id = Guid.NewGuid(), Date = Today.AddYears(-1) };
        Store.Write(() =>
        {
            Store.Slots.Add(lastYear);
            Store.Registrations.Add(new SlotRegistration { PilotId = User.Id, SlotId = lastYear.Id, Status = SlotStatus.Completed });
            Store.Registrations.First(x => x.PilotId == User.Id && Store.Slots.Single(y => y.Id == x.SlotId).Date == Today).Status = SlotStatus.Completed;
        });
        var page = Render<Documents>();
        page.WaitForAssertion(() => Assert.Equal([$"{Today.Year}", $"{Today.Year - 1}"], page.FindAll(".listview-title").Select(x => x.TextContent)));
        // Each list's ".in" texts must already be in ordinal order.
        Assert.All(page.FindAll("ul"), x => Assert.Equal(x.QuerySelectorAll(".in").Select(n => n.TextContent).Order(StringComparer.Ordinal), x.QuerySelectorAll(".in").Select(n => n.TextContent)));
        // The last group is last year's, and its first entry is that month's invoice.
        Assert.StartsWith($"Invoice {Today.AddYears(-1):yyyy-MM}", page.FindAll("ul").Last().Text());
    }

    [Fact]
    public void DownloadsATappedDocument()
    {
        SignIn("pilot.b");
        var month = Today.AddDays(-1);
        var page = Render<Documents>();
        page.Tap($"Invoice {month:yyyy-MM}");
        // The download is keyed by a file name whose month is not zero-padded, unlike the tapped
        // label. "%PDF" is the start of every PDF file.
        Eventually(() => Assert.StartsWith("%PDF", Encoding.ASCII.GetString(Downloads[$"Invoice_{month.Month}_{month.Year}.pdf"])));
    }
}
