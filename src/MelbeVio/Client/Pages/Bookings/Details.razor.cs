/*
 * Shows one booking, chosen by the GUID in the route, as a read-only page. A spinner is rendered
 * until OnInitializedAsync has fetched the booking from api/bookings/{Id} into _booking. Blazor
 * then renders the component again and BuildRenderTree fills in the booking table and the
 * passenger list. The booking table holds the number, phone, e-mail, totals, amount due,
 * affiliate, meeting point and note. Neither method is called by the other; they share only
 * _booking.
 */
using MelbeVio.Client.Services;
using MelbeVio.Client.Shared;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace MelbeVio.Client.Pages.Bookings;

/// <summary>
/// The guid constraint means a path whose segment is not a GUID does not match this page, so Id
/// always holds a parsed GUID.
/// </summary>
[Route("/bookings/{id:guid}")]
[Authorize(Policy = "CanViewBookingDetails")]
[Layout(typeof(MainLayout))]
public class Details : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to every element so the component's scoped styles match. The same
    /// literal is written inside the markup strings below, so changing it means changing every one
    /// of those literals too.
    /// </summary>
    private const string CssScope = "b-6cszfkk0md";

    [Parameter]
    public Guid Id { get; set; }

    [Inject] private HttpClient Http { get; set; }
    [Inject] private ToastService ToastService { get; set; }
    [Inject] private VibrationService VibrationService { get; set; }
    [Inject] private ILocalStorageService LocalStorage { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private AppState AppState { get; set; }
    [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; }

    /// <summary>
    /// Null until the fetch completes, and while null the spinner is shown. A JSON body of null
    /// also leaves it null, so the page keeps spinning.
    /// </summary>
    private Booking _booking;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The spinner uses sequence 0 and returns early. Nothing below may touch _booking before
        // this check.
        if (_booking == null)
        {
            builder.OpenComponent<SpinnerWithOverlay>(0);
            builder.CloseComponent();
            return;
        }

        // Each builder call carries a fixed sequence number that the renderer uses to diff
        // renders. Any new frame needs its own number, and existing numbers must not be reused for
        // other positions.
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "section full");
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "section-title medium");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, _booking.Name);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n    ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "wide-block pt-2 pb-2");
        builder.AddAttribute(11, CssScope);
        builder.OpenElement(12, "table");
        builder.AddAttribute(13, CssScope);

        builder.OpenElement(14, "tr");
        builder.AddAttribute(15, CssScope);
        builder.AddMarkupContent(16, "<th b-6cszfkk0md>Booking #:</th>\r\n          ");
        builder.OpenElement(17, "td");
        builder.AddAttribute(18, "class", "ps-2");
        builder.AddAttribute(19, CssScope);
        builder.OpenElement(20, "a");
        // The booking number links to DashboardUrl, and target _blank opens it in a new tab.
        builder.AddAttribute(21, "href", _booking.DashboardUrl);
        builder.AddAttribute(22, "target", "_blank");
        builder.AddAttribute(23, CssScope);
        builder.AddContent(24, _booking.BookingNumber);
        builder.AddMarkupContent(25, "<ion-icon style=\"margin-left: 4px;\" name=\"open-outline\" b-6cszfkk0md></ion-icon>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n        ");

        builder.OpenElement(27, "tr");
        builder.AddAttribute(28, CssScope);
        builder.AddMarkupContent(29, "<th b-6cszfkk0md>Phone:</th>\r\n          ");
        builder.OpenElement(30, "td");
        builder.AddAttribute(31, "class", "ps-2");
        builder.AddAttribute(32, CssScope);
        builder.OpenElement(33, "a");
        // Plain string concatenation, so a null Phone yields the href "tel:" with no number and an
        // empty link text.
        builder.AddAttribute(34, "href", "tel:" + _booking.Phone);
        builder.AddAttribute(35, CssScope);
        builder.AddContent(36, _booking.Phone);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(37, "\r\n        ");

        builder.OpenElement(38, "tr");
        builder.AddAttribute(39, CssScope);
        builder.AddMarkupContent(40, "<th b-6cszfkk0md>E-Mail:</th>\r\n          ");
        builder.OpenElement(41, "td");
        builder.AddAttribute(42, "class", "ps-2");
        builder.AddAttribute(43, CssScope);
        builder.OpenElement(44, "a");
        builder.AddAttribute(45, "href", "mailto:" + _booking.Email);
        builder.AddAttribute(46, CssScope);
        builder.AddContent(47, _booking.Email);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // TotalCost is nullable and ReceiptTotal is not, so a null TotalCost compares unequal and
        // takes this branch. For example, TotalCost 120 and ReceiptTotal 100 show "Computed total:
        // CHF 120.00" and "Booking total: CHF 100.00", while equal values show a single Total row.
        if (_booking.TotalCost != _booking.ReceiptTotal)
        {
            builder.OpenElement(48, "tr");
            builder.AddAttribute(49, CssScope);
            builder.AddMarkupContent(50, "<th b-6cszfkk0md>Computed total:</th>\r\n            ");
            builder.OpenElement(51, "td");
            builder.AddAttribute(52, "class", "ps-2");
            builder.AddAttribute(53, CssScope);
            builder.AddContent(54, "CHF ");
            // A null TotalCost adds no text, leaving just "CHF " in the cell.
            builder.AddContent(55, _booking.TotalCost?.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n          ");

            builder.OpenElement(57, "tr");
            builder.AddAttribute(58, CssScope);
            builder.AddMarkupContent(59, "<th b-6cszfkk0md>Booking total:</th>\r\n            ");
            builder.OpenElement(60, "td");
            builder.AddAttribute(61, "class", "ps-2");
            builder.AddAttribute(62, CssScope);
            builder.AddContent(63, "CHF ");
            // N2 formats with the current culture and two decimals, so 1234.5 gives "1,234.50"
            // under an English culture.
            builder.AddContent(64, _booking.ReceiptTotal.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(65, "tr");
            builder.AddAttribute(66, CssScope);
            builder.AddMarkupContent(67, "<th b-6cszfkk0md>Total:</th>\r\n            ");
            builder.OpenElement(68, "td");
            builder.AddAttribute(69, "class", "ps-2");
            builder.AddAttribute(70, CssScope);
            builder.AddContent(71, "CHF ");
            builder.AddContent(72, _booking.ReceiptTotal.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(73, "tr");
        builder.AddAttribute(74, CssScope);
        builder.AddMarkupContent(75, "<th b-6cszfkk0md>Amount due:</th>\r\n          ");
        builder.OpenElement(76, "td");
        // Any nonzero amount, negative as well as positive, gets text-danger. A zero amount leaves
        // the class as "ps-2 " with a trailing space.
        builder.AddAttribute(77, "class", "ps-2 " + (_booking.AmountDue != 0m ? "text-danger" : string.Empty));
        builder.AddAttribute(78, CssScope);
        builder.AddMarkupContent(79, "CHF\r\n            ");
        builder.AddContent(80, _booking.AmountDue.ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(81, "\r\n        ");

        builder.OpenElement(82, "tr");
        builder.AddAttribute(83, CssScope);
        builder.AddMarkupContent(84, "<th b-6cszfkk0md>Affiliate:</th>\r\n          ");
        builder.OpenElement(85, "td");
        builder.AddAttribute(86, "class", "ps-2");
        builder.AddAttribute(87, CssScope);
        builder.AddContent(88, _booking.Affiliate);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(89, "\r\n        ");

        // The label sits in its own header row, and the value goes in the next row with colspan 2
        // so long text spans the full table width.
        builder.AddMarkupContent(90, "<tr b-6cszfkk0md><th b-6cszfkk0md>Meeting Point:</th></tr>\r\n        ");
        builder.OpenElement(91, "tr");
        builder.AddAttribute(92, CssScope);
        builder.OpenElement(93, "td");
        builder.AddAttribute(94, "colspan", "2");
        builder.AddAttribute(95, "class", "ps-2");
        builder.AddAttribute(96, CssScope);
        builder.AddContent(97, _booking.MeetingPoint);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(98, "\r\n        ");

        builder.AddMarkupContent(99, "<tr b-6cszfkk0md><th b-6cszfkk0md>Note:</th></tr>\r\n        ");
        builder.OpenElement(100, "tr");
        builder.AddAttribute(101, CssScope);
        builder.OpenElement(102, "td");
        builder.AddAttribute(103, "colspan", "2");
        builder.AddAttribute(104, "class", "ps-2");
        builder.AddAttribute(105, CssScope);
        builder.AddContent(106, _booking.Note);
        builder.CloseElement();
        builder.CloseElement();

        // Closes the table, the wide-block div and the first section div, in that order, matching
        // the three opens above.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "section full");
        builder.AddAttribute(109, CssScope);
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "section-title medium");
        builder.AddAttribute(112, CssScope);
        builder.AddMarkupContent(113, "\r\n      Passengers\r\n      ");
        builder.OpenElement(114, "span");
        builder.AddAttribute(115, "class", "small badge badge-success");
        builder.AddAttribute(116, CssScope);
        // The badge shows the passenger count, so Passengers must be non-null here.
        builder.AddContent(117, _booking.Passengers.Count);
        builder.AddMarkupContent(118, "<ion-icon name=\"person\" style=\"margin-left: 4px\" b-6cszfkk0md></ion-icon>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(119, "\r\n    ");
        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "list-group");
        builder.AddAttribute(122, CssScope);

        // Each passenger reuses the same sequence numbers on every iteration without a key, so
        // items are diffed by position in the list.
        foreach (var passenger in _booking.Passengers)
        {
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "list-group-item");
            builder.AddAttribute(125, CssScope);
            builder.OpenElement(126, "div");
            builder.AddAttribute(127, "class", "d-flex justify-content-start");
            builder.AddAttribute(128, CssScope);
            builder.AddMarkupContent(129, "<div class=\"align-self-center\" b-6cszfkk0md><span class=\"badge badge-indicator badge-payment-method badge-secondary\" b-6cszfkk0md><ion-icon name=\"person\" b-6cszfkk0md></ion-icon></span></div>\r\n            ");
            builder.AddMarkupContent(130, "<div class=\"ms-3 w-100 align-self-center\" b-6cszfkk0md>\r\n              Single seat\r\n            </div>\r\n            ");
            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "d-flex justify-content-end align-items-center w-100");
            builder.AddAttribute(133, CssScope);
            builder.OpenElement(134, "span");
            builder.AddAttribute(135, CssScope);
            // A null Cost prints "CHF 0" rather than "CHF 0.00". A set cost is formatted with N2.
            builder.AddContent(136, "CHF " + (passenger.Cost?.ToString("N2") ?? "0"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// GoBackEnabled is set before the fetch starts, so it is already on while the spinner shows.
    /// If the request returns a non-success status, GetFromJsonAsync throws and _booking stays
    /// null.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        AppState.GoBackEnabled = true;

        _booking = await Http.GetFromJsonAsync<Booking>($"api/bookings/{Id}");
    }
}
