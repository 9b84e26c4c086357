/*
 * Renders the booking Details page for seeded bookings, looked up by customer name. It checks the
 * table of contact and amount fields, the passenger list and its badge, the external dashboard
 * link, and that the page turns on AppState's back arrow.
 */
using Bunit;
using MelbeVio.Client.Pages.Bookings;
using MelbeVio.Client.Services;
using Microsoft.Extensions.DependencyInjection;

namespace MelbeVio.Tests;

public class BookingTests : AppTest
{
    [Fact]
    public void ShowsTheBookingWithContactsAndTotals()
    {
        SignIn("driver");
        var page = Render<Details>(p => p.Add(x => x.Id, Booking("Liam Müller")));
        page.WaitForAssertion(() => Assert.Equal("Liam Müller", page.Find(".section-title").TextContent));
        // The cells are compared in page order: reference, phone, email, the three amounts, then
        // two places and a note.
        Assert.Equal(["B-1002", "+41 79 200 00 02", "liam@example.com", "CHF 360.00", "CHF 180.00", "CHF 180.00", "Hotel Eiger", "Höhematte", "Wants photos"],
            page.FindAll("table td").Select(x => x.Text()));
        Assert.Equal(["tel:+41 79 200 00 02", "mailto:liam@example.com"], page.FindAll("a[href^=tel], a[href^=mailto]").Select(x => x.GetAttribute("href")));
        // Index 5 is the sixth cell, the second CHF 180.00 amount, which must carry text-danger.
        Assert.Contains("text-danger", page.FindAll("table td")[5].ClassName);
        Assert.True(Services.GetRequiredService<AppState>().GoBackEnabled);
    }

    [Fact]
    public void ListsThePassengersWithTheirCost()
    {
        SignIn("desk");
        var page = Render<Details>(p => p.Add(x => x.Id, Booking("Mia Fischer")));
        // The Mia Fischer booking has two passenger rows, each a single seat at CHF 170.00, and
        // its success badge reads 2.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".list-group-item").Count));
        Assert.All(page.FindAll(".list-group-item"), x => Assert.Equal("Single seat CHF 170.00", x.Text()));
        Assert.Equal("2", page.Find(".badge-success").TextContent);
    }

    [Fact]
    public void OpensTheBookingInTheDashboard()
    {
        SignIn("desk");
        var page = Render<Details>(p => p.Add(x => x.Id, Booking("Mia Fischer")));
        var link = page.WaitForElement("a[target=_blank]");
        Assert.StartsWith("http", link.GetAttribute("href"));
    }

    /// <summary>
    /// Single throws unless exactly one seeded booking has that name. The Id returned is the one
    /// handed to Details as its parameter.
    /// </summary>
    private Guid Booking(string name) => Read(s => s.Bookings.Single(x => x.Booking.Name == name).Booking.Id);
}
