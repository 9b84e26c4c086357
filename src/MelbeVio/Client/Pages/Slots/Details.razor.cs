/*
 * Shows one slot, chosen by the GUID in the route, and lets Desk or Admin users set its status.
 * OnInitializedAsync reads the signed-in user from the cascading authentication state and then
 * fetches the slot. For those roles, when the slot date is no later than tomorrow, it also adds a
 * right-hand navigation item that opens a status modal. BuildRenderTree shows a spinner until Slot
 * is set, then renders a summary table, a BookingList and a PilotList for the same Id, and the
 * modal. The modal's buttons hide it and then PUT the chosen status through SetSlotStatus.
 */
using MelbeVio.Client.Components;
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Services;
using MelbeVio.Client.Shared;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using System.Security.Claims;
using System.Net.Http.Json;

namespace MelbeVio.Client.Pages.Slots;

[Route("/slots/{id:guid}")]
[Authorize(Policy = "CanViewSlotDetails")]
[Layout(typeof(MainLayout))]
public class Details : ComponentBase
{
    /// <summary>
    /// Bare attribute added to each element for scoped styles. The same literal appears inside the
    /// markup strings and must change with it.
    /// </summary>
    private const string CssScope = "b-izpd7h7bx2";

    [Inject] private HttpClient Http { get; set; }
    [Inject] private ToastService ToastService { get; set; }
    [Inject] private VibrationService VibrationService { get; set; }
    [Inject] private ILocalStorageService LocalStorage { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private AppState AppState { get; set; }
    [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; }

    [Parameter] public Guid Id { get; set; }
    /// <summary>
    /// Supplied by an ancestor that cascades authentication state. It is awaited once during
    /// initialization.
    /// </summary>
    [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
    /// <summary>
    /// Assigned before Slot is fetched, so it is already set whenever the full page, which reads
    /// its roles, is rendered.
    /// </summary>
    public ClaimsPrincipal User { get; set; }
    /// <summary>
    /// Set only by the reference capture when the modal is rendered, which happens once Slot is
    /// non-null. The navigation item and the modal buttons call it through this property.
    /// </summary>
    private Modal FlightStatusModal { get; set; }

    Slot Slot { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Spinner at sequence 0, then an early return, so nothing below reads a null Slot or User.
        if (Slot == null)
        {
            builder.OpenComponent<SpinnerWithOverlay>(0);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "section full");
        builder.AddAttribute(3, CssScope);
        builder.AddMarkupContent(4, "<div class=\"section-title medium\" b-izpd7h7bx2>Slot</div>\n    ");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "wide-block pt-2 pb-2");
        builder.AddAttribute(7, CssScope);
        builder.OpenElement(8, "table");
        builder.AddAttribute(9, CssScope);

        builder.OpenElement(10, "tr");
        builder.AddAttribute(11, CssScope);
        builder.AddMarkupContent(12, "<th b-izpd7h7bx2>Date:</th>\n          ");
        builder.OpenElement(13, "td");
        builder.AddAttribute(14, "class", "ps-2");
        builder.AddAttribute(15, CssScope);
        // Uses the current culture's short date pattern.
        builder.AddContent(16, Slot.Date.ToShortDateString());
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n        ");

        builder.OpenElement(18, "tr");
        builder.AddAttribute(19, CssScope);
        builder.AddMarkupContent(20, "<th b-izpd7h7bx2>Time:</th>\n          ");
        builder.OpenElement(21, "td");
        builder.AddAttribute(22, "class", "ps-2");
        builder.AddAttribute(23, CssScope);
        // The escaped colon is needed in this custom format string. For example, 9 hours 5 minutes
        // renders as "09:05".
        builder.AddContent(24, Slot.Time.ToString(@"hh\:mm"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n        ");

        builder.OpenElement(26, "tr");
        builder.AddAttribute(27, CssScope);
        builder.AddMarkupContent(28, "<th b-izpd7h7bx2>Pilots:</th>\n          ");
        builder.OpenElement(29, "td");
        builder.AddAttribute(30, "class", "ps-2");
        builder.AddAttribute(31, CssScope);
        builder.AddContent(32, Slot.PilotsCount);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n        ");

        builder.OpenElement(34, "tr");
        builder.AddAttribute(35, CssScope);
        builder.AddMarkupContent(36, "<th b-izpd7h7bx2>Passengers:</th>\n          ");
        builder.OpenElement(37, "td");
        builder.AddAttribute(38, "class", "ps-2");
        builder.AddAttribute(39, CssScope);
        builder.AddContent(40, Slot.PassengerCount);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "section full");
        builder.AddAttribute(43, CssScope);
        builder.OpenComponent<BookingList>(44);
        // Both child lists get the route Id rather than a value read from Slot.
        builder.AddComponentParameter(45, "SlotId", Id);
        builder.CloseComponent();
        builder.CloseElement();

        // True only for Desk or Admin and a slot date no later than tomorrow. With today as the
        // 10th, slots on the 11th or any past day qualify, while the 12th does not.
        var canUpdateStatus = (User.IsInRole("Desk") || User.IsInRole("Admin"))
            && Slot.Date <= DateTime.Today.AddDays(1).Date;

        builder.OpenComponent<PilotList>(46);
        builder.AddComponentParameter(47, "SlotId", Id);
        // This is the same rule that decides whether the navigation item is added during
        // initialization.
        builder.AddComponentParameter(48, "OnClickEnabled", canUpdateStatus);
        builder.CloseComponent();

        builder.OpenComponent<Modal>(49);
        builder.AddAttribute(50, "ChildContent", (RenderFragment)(modalBuilder =>
        {
            modalBuilder.OpenComponent<ModalIcon>(51);
            modalBuilder.AddAttribute(52, "ChildContent", (RenderFragment)(iconBuilder =>
            {
                iconBuilder.AddMarkupContent(53, "<span class=\"badge badge-indicator\" style=\"height:50px; width:50px; font-size:40px;\" b-izpd7h7bx2>\n        🪂\n      </span>");
            }));
            modalBuilder.CloseComponent();
            modalBuilder.AddMarkupContent(54, "\n    ");

            modalBuilder.OpenComponent<ModalHeader>(55);
            modalBuilder.AddAttribute(56, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.AddContent(57, "Set status to?");
            }));
            modalBuilder.CloseComponent();
            modalBuilder.AddMarkupContent(58, "\n    ");

            modalBuilder.OpenComponent<ModalFooter>(59);
            modalBuilder.AddAttribute(60, "ChildContent", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenElement(61, "div");
                footerBuilder.AddAttribute(62, "class", "btn-list");
                footerBuilder.AddAttribute(63, CssScope);

                footerBuilder.OpenElement(64, "button");
                footerBuilder.AddAttribute(65, "class", "btn btn-block btn-text-success");
                // Hiding is awaited before the PUT, so the modal closes even if the status request
                // then throws.
                footerBuilder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    await FlightStatusModal.Hide();
                    await SetSlotStatus(SlotStatus.Completed);
                }));
                footerBuilder.AddAttribute(67, CssScope);
                footerBuilder.AddContent(68, "Completed");
                footerBuilder.CloseElement();
                footerBuilder.AddMarkupContent(69, "\n        ");

                footerBuilder.OpenElement(70, "button");
                footerBuilder.AddAttribute(71, "class", "btn btn-block btn-text-danger");
                footerBuilder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    await FlightStatusModal.Hide();
                    await SetSlotStatus(SlotStatus.NoPax);
                }));
                footerBuilder.AddAttribute(73, CssScope);
                footerBuilder.AddContent(74, "No pax");
                footerBuilder.CloseElement();
                footerBuilder.AddMarkupContent(75, "\n        ");

                footerBuilder.OpenElement(76, "button");
                footerBuilder.AddAttribute(77, "class", "btn btn-block btn-text-danger");
                footerBuilder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    await FlightStatusModal.Hide();
                    await SetSlotStatus(SlotStatus.BadWeather);
                }));
                footerBuilder.AddAttribute(79, CssScope);
                footerBuilder.AddContent(80, "Bad weather");
                footerBuilder.CloseElement();
                footerBuilder.AddMarkupContent(81, "\n        ");

                footerBuilder.OpenElement(82, "button");
                footerBuilder.AddAttribute(83, "class", "btn btn-block btn-text-secondary");
                footerBuilder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    // Close only hides the modal and sends no request.
                    await FlightStatusModal.Hide();
                }));
                footerBuilder.AddAttribute(85, CssScope);
                footerBuilder.AddContent(86, "Close");
                footerBuilder.CloseElement();

                footerBuilder.CloseElement();
            }));
            modalBuilder.CloseComponent();
        }));
        // Component reference captures must follow the component's attributes and come before
        // CloseComponent. This keeps FlightStatusModal pointing at the live instance after each
        // render.
        builder.AddComponentReferenceCapture(87, value => FlightStatusModal = (Modal)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The user is read first so that User is set before the render that follows the slot fetch
    /// needs it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        AppState.GoBackEnabled = true;

        User = (await AuthenticationStateTask).User;

        Slot = await Http.GetFromJsonAsync<Slot>($"/api/slots/{Id}");

        if (User.IsInRole("Desk") || User.IsInRole("Admin"))
        {
            // If Slot is null, the lifted comparison is false and no navigation item is added. The
            // date rule matches canUpdateStatus, for example, a slot tomorrow qualifies.
            if (Slot?.Date.Date <= DateTime.Today.AddDays(1).Date)
            {
                // The click handler calls Show on the captured modal reference, which exists once
                // the page has rendered with a non-null Slot.
                AppState.AddRightNavigationItem(new RightNavigationActionItem()
                {
                    Text = "Update Slot Status",
                    Icon = "checkmark-circle-outline",
                    OnClickFunction = () => FlightStatusModal.Show(),
                });
            }
        }
    }

    /// <summary>
    /// The enum is formatted into the path by name, so SlotStatus.NoPax requests
    /// api/slots/{Id}/NoPax with a JSON null body. The response is discarded, and Slot is not
    /// reloaded afterwards.
    /// </summary>
    private async Task SetSlotStatus(SlotStatus status)
    {
        await Http.PutAsJsonAsync<object>($"api/slots/{Id}/{status}", null);
    }
}
