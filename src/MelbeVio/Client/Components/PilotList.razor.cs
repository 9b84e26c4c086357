/*
 * Shows one slot's registrations as two lists, regular pilots and pilots on request, and lets a
 * user set a flight status on a registration. OnInitializedAsync reads the user from the cascading
 * authentication state, and OnParametersSetAsync and OnNotifyDataChanged both call Load, which
 * fetches the registrations and re-renders. Clicking a row runs HandleClick. It either stores
 * SelectedPilotId and opens the flight status modal, or opens the already-approved modal. A status
 * button hides the modal, then SetSlotRegistrationStatus sends a PUT for the stored pilot and
 * clears the selection. The role checks in rendering and in HandleClick use the User value set
 * during initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Services;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Components.Authorization;

namespace MelbeVio.Client.Components;

/// <summary>
/// The markup is built by hand in BuildRenderTree rather than from a Razor template; all data comes
/// from one GET per Load.
/// </summary>
public class PilotList : DataComponent
{
    [Parameter] public String Title { get; set; }
    /// <summary>
    /// SlotId is put into both the GET and the PUT URL, so changing it and re-setting parameters
    /// loads another slot's registrations.
    /// </summary>
    [Parameter] public Guid SlotId { get; set; }
    /// <summary>
    /// When false, row clicks still reach HandleClick, but no modal opens.
    /// </summary>
    [Parameter] public bool OnClickEnabled { get; set; }

    [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
    /// <summary>
    /// Assigned once in OnInitializedAsync and null before that; row rendering and HandleClick call
    /// IsInRole on it.
    /// </summary>
    public System.Security.Claims.ClaimsPrincipal User { get; set; }

    [Inject] private HttpClient Http { get; set; }
    [Inject] private ToastService ToastService { get; set; }
    [Inject] private VibrationService VibrationService { get; set; }
    [Inject] private ILocalStorageService LocalStorage { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private AppState AppState { get; set; }
    [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; }
    /// <summary>
    /// This and FlightStatusModal are filled by AddComponentReferenceCapture during rendering, so
    /// they are null until the first render has run.
    /// </summary>
    private Modal SlotAlreadyApprovedModal { get; set; }
    private Modal FlightStatusModal { get; set; }

    /// <summary>
    /// Set by HandleClick when the status modal opens, read by the PUT in
    /// SetSlotRegistrationStatus, then cleared to null.
    /// </summary>
    private String SelectedPilotId { get; set; }
    /// <summary>
    /// Null until the first Load completes. The renderer uses null to show a spinner and an empty
    /// list to show a "none" message.
    /// </summary>
    private List<SlotRegistration> SlotRegistrations { get; set; }
    /// <summary>
    /// Pilots and PilotsOnRequest filter again and build a new list on every access, and each
    /// returns null while SlotRegistrations is null.
    /// </summary>
    private List<SlotRegistration> Pilots => SlotRegistrations?.Where(x => !x.OnRequest).ToList();
    private List<SlotRegistration> PilotsOnRequest => SlotRegistrations?.Where(x => x.OnRequest).ToList();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Pilots section
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "section full");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "section-title medium");
        builder.AddContent(4, "Pilots ");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "small badge badge-success");
        // Shows 0 both while loading (null) and when the list is empty.
        builder.AddContent(7, Pilots?.Count ?? 0);
        builder.AddMarkupContent(8, "<ion-icon name=\"person\" style=\"margin-left: 4px\"></ion-icon>");
        builder.CloseElement();
        builder.CloseElement();

        // Copied to a local so the filter runs once for the null check, the Any check and the
        // loop.
        var pilots = Pilots;
        if (pilots != null && pilots.Any())
        {
            builder.OpenElement(12, "ul");
            builder.AddAttribute(13, "class", "listview simple-listview");
            foreach (var registration in pilots)
            {
                builder.OpenElement(15, "li");
                // Booked rows get the "is-booked" class; other rows get an empty class value.
                builder.AddAttribute(16, "class", registration.IsBooked ? "is-booked" : string.Empty);
                // Each foreach iteration has its own registration variable, so every row's
                // callback passes that row's PilotId.
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => HandleClick(e, registration.PilotId)));
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "item d-flex justify-content-start w-100");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "align-self-center");
                // Avatar badge: an unapproved lead gets a faded star, an unapproved non-lead gets
                // no badge, and any approved registration gets a checkmark whether or not it is a
                // lead.
                if (!registration.ApprovedAt.HasValue)
                {
                    if (registration.IsLead)
                    {
                        builder.OpenComponent<Avatar>(25);
                        builder.AddComponentParameter(26, "Url", registration.Avatar);
                        builder.AddAttribute(27, "ChildContent", (RenderFragment)(icon =>
                            icon.AddMarkupContent(28, "<ion-icon name=\"star\" style=\"opacity: 0.45;\"></ion-icon>")));
                        builder.CloseComponent();
                    }
                    else
                    {
                        builder.OpenComponent<Avatar>(29);
                        builder.AddComponentParameter(30, "Url", registration.Avatar);
                        builder.CloseComponent();
                    }
                }
                else
                {
                    builder.OpenComponent<Avatar>(31);
                    builder.AddComponentParameter(32, "Url", registration.Avatar);
                    builder.AddAttribute(33, "ChildContent", (RenderFragment)(icon =>
                        icon.AddMarkupContent(34, "<ion-icon name=\"checkmark-sharp\"></ion-icon>")));
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "ms-3 w-100 align-self-center");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "d-flex flex-column");
                builder.AddContent(42, registration.Fullname);
                // Desk and Admin users see category, handicap, score, no-show counts and
                // registration time; everyone else sees only the no-show counts.
                if (User.IsInRole("Desk") || User.IsInRole("Admin"))
                {
                    builder.OpenElement(43, "span");
                    builder.AddAttribute(44, "class", "score");
                    builder.AddContent(46, "Category: ");
                    builder.AddContent(47, registration.Category);
                    builder.CloseElement();

                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "score");
                    builder.AddContent(52, "Handicap: ");
                    builder.AddContent(53, registration.Handicap);
                    builder.CloseElement();

                    builder.OpenElement(55, "span");
                    builder.AddAttribute(56, "class", "score");
                    builder.AddContent(58, "Score: ");
                    builder.AddContent(59, registration.Score);
                    builder.CloseElement();

                    builder.OpenElement(61, "span");
                    builder.AddAttribute(62, "class", "score");
                    builder.AddContent(64, "No Shows - Paid: ");
                    builder.AddContent(65, registration.PaidNoShow);
                    builder.AddContent(66, " Unpaid: ");
                    builder.AddContent(67, registration.UnpaidNoShow);
                    builder.CloseElement();

                    if (registration.TimeOfRegistration.HasValue)
                    {
                        builder.OpenElement(68, "span");
                        builder.AddAttribute(69, "class", "score");
                        builder.AddContent(71, "Registration time: ");
                        // The format gives day.month.year and 24-hour hours:minutes:seconds; the
                        // colon after HH is escaped so it is printed literally.
                        builder.AddContent(72, registration.TimeOfRegistration?.ToString("dd.MM.yyyy HH\\:mm:ss"));
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(73, "span");
                    builder.AddAttribute(74, "class", "score");
                    builder.AddContent(76, "No Shows - Paid: ");
                    builder.AddContent(77, registration.PaidNoShow);
                    builder.AddContent(78, " Unpaid: ");
                    builder.AddContent(79, registration.UnpaidNoShow);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "d-flex justify-content-end align-items-center");
                // Completed and DoubleAirTime get a green badge with the status description,
                // Pending gets no badge, and every other status gets a red badge.
                if (registration.Status == SlotStatus.Completed || registration.Status == SlotStatus.DoubleAirTime)
                {
                    builder.OpenElement(84, "span");
                    builder.AddAttribute(85, "class", "small badge badge-success");
                    builder.AddContent(87, registration.Status.GetDescription());
                    builder.CloseElement();
                }
                else if (registration.Status != SlotStatus.Completed && registration.Status != SlotStatus.Pending)
                {
                    builder.OpenElement(88, "span");
                    builder.AddAttribute(89, "class", "small badge badge-danger");
                    builder.AddContent(91, registration.Status.GetDescription());
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (pilots != null)
        {
            // The list is loaded but has no regular pilots, so a static message replaces the list.
            builder.AddMarkupContent(92, "<ul class=\"listview simple-listview\"><li>No pilots have signed in.</li></ul>");
        }
        else
        {
            // Pilots is null, meaning Load has not finished, so a spinner row is shown instead.
            builder.OpenElement(93, "ul");
            builder.AddAttribute(94, "class", "listview simple-listview");
            builder.OpenElement(96, "li");
            builder.AddAttribute(97, "style", "justify-content: center;");
            builder.OpenComponent<MelbeVio.Client.Shared.Spinner>(99);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Pilots on request section
        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "section full");
        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "section-title medium");
        builder.AddContent(107, "Pilots On Request ");
        builder.OpenElement(108, "span");
        builder.AddAttribute(109, "class", "small badge badge-success");
        builder.AddContent(111, PilotsOnRequest?.Count ?? 0);
        builder.AddMarkupContent(112, "<ion-icon name=\"person\" style=\"margin-left: 4px\"></ion-icon>");
        builder.CloseElement();
        builder.CloseElement();

        // On-request rows are simpler than regular rows: avatar with a checkmark when approved,
        // and the name only, with no lead star, booked class, role-based details or status badge.
        var pilotsOnRequest = PilotsOnRequest;
        if (pilotsOnRequest != null && pilotsOnRequest.Any())
        {
            builder.OpenElement(113, "ul");
            builder.AddAttribute(114, "class", "listview simple-listview");
            foreach (var registration in pilotsOnRequest)
            {
                builder.OpenElement(116, "li");
                // This uses the same HandleClick as regular rows, so on-request pilots can also
                // get a status through the modal.
                builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => HandleClick(e, registration.PilotId)));
                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "class", "item d-flex justify-content-start w-100");
                builder.OpenElement(122, "div");
                builder.AddAttribute(123, "class", "align-self-center");
                if (!registration.ApprovedAt.HasValue)
                {
                    builder.OpenComponent<Avatar>(125);
                    builder.AddComponentParameter(126, "Url", registration.Avatar);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<Avatar>(127);
                    builder.AddComponentParameter(128, "Url", registration.Avatar);
                    builder.AddAttribute(129, "ChildContent", (RenderFragment)(icon =>
                        icon.AddMarkupContent(130, "<ion-icon name=\"checkmark-sharp\"></ion-icon>")));
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(132, "div");
                builder.AddAttribute(133, "class", "ms-3 w-100 align-self-center");
                builder.OpenElement(135, "div");
                builder.AddAttribute(136, "class", "d-flex flex-column");
                builder.AddContent(138, registration.Fullname);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (pilotsOnRequest != null)
        {
            builder.AddMarkupContent(139, "<ul class=\"listview simple-listview\"><li>No pilots on request.</li></ul>");
        }
        else
        {
            builder.OpenElement(140, "ul");
            builder.AddAttribute(141, "class", "listview simple-listview");
            builder.OpenElement(143, "li");
            builder.AddAttribute(144, "style", "justify-content: center;");
            builder.OpenComponent<MelbeVio.Client.Shared.Spinner>(146);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Flight status modal
        builder.OpenComponent<Modal>(148);
        builder.AddAttribute(149, "ChildContent", (RenderFragment)(modal =>
        {
            modal.OpenComponent<ModalFooter>(150);
            modal.AddAttribute(151, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenElement(152, "div");
                footer.AddAttribute(153, "class", "btn-list");
                RenderStatusButton(footer, 155, "btn btn-block btn-text-success", SlotStatus.Completed, "Completed");
                RenderStatusButton(footer, 161, "btn btn-block btn-text-success", SlotStatus.DoubleAirTime, "Double air time");
                RenderStatusButton(footer, 167, "btn btn-block btn-text-danger", SlotStatus.NoPax, "No pax");
                RenderStatusButton(footer, 173, "btn btn-block btn-text-danger", SlotStatus.BadWeather, "Bad weather");
                RenderStatusButton(footer, 179, "btn btn-block btn-text-danger", SlotStatus.PaidNoShow, "Paid no show");
                RenderStatusButton(footer, 185, "btn btn-block btn-text-danger", SlotStatus.UnpaidNoShow, "Unpaid no show");
                RenderStatusButton(footer, 191, "btn btn-block btn-text-danger", SlotStatus.NotAvailable, "Not available");
                // A null status makes this the Close button: it hides the modal and sends nothing,
                // and SelectedPilotId stays as it was.
                RenderStatusButton(footer, 197, "btn btn-block btn-text-secondary", null, "Close");
                footer.CloseElement();
            }));
            modal.CloseComponent();
        }));
        // Keeps the rendered Modal instance so HandleClick and the status buttons can call Show
        // and Hide on it.
        builder.AddComponentReferenceCapture(202, value => FlightStatusModal = (Modal)value);
        builder.CloseComponent();

        // Slot already approved modal
        builder.OpenComponent<Modal>(204);
        builder.AddAttribute(205, "ChildContent", (RenderFragment)(modal =>
        {
            modal.OpenComponent<ModalIcon>(206);
            modal.AddAttribute(207, "ChildContent", (RenderFragment)(icon =>
                icon.AddMarkupContent(208, "<span class=\"badge badge-indicator\" style=\"height:50px; width:50px; font-size:40px;\">\u26A0\uFE0F</span>")));
            modal.CloseComponent();

            modal.OpenComponent<ModalHeader>(210);
            modal.AddAttribute(211, "ChildContent", (RenderFragment)(header =>
                header.AddContent(212, "Slot already approved")));
            modal.CloseComponent();

            modal.OpenComponent<ModalBody>(214);
            modal.AddAttribute(215, "ChildContent", (RenderFragment)(body =>
                body.AddContent(216, "This slot has already been approved by the pilot. Please reach out to an Administrator if the status needs to be changed after approval.")));
            modal.CloseComponent();

            modal.OpenComponent<ModalFooter>(218);
            modal.AddAttribute(219, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenElement(220, "div");
                footer.AddAttribute(221, "class", "btn-inline");
                footer.OpenElement(223, "button");
                footer.AddAttribute(224, "class", "btn btn-block");
                footer.AddAttribute(225, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    // The Ok button only hides the modal; no request is made.
                    await SlotAlreadyApprovedModal.Hide();
                }));
                footer.AddContent(227, "Ok");
                footer.CloseElement();
                footer.CloseElement();
            }));
            modal.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(228, value => SlotAlreadyApprovedModal = (Modal)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one footer button. OpenRegion gives the button its own sequence-number scope, so the
    /// inner numbers 0–3 can be reused by every call without clashing in the diff.
    /// </summary>
    private void RenderStatusButton(RenderTreeBuilder builder, int sequence, string cssClass, SlotStatus? status, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", cssClass);
        // The modal is hidden before the PUT is awaited, so it closes even if the request is slow
        // or fails.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            await FlightStatusModal.Hide();
            if (status.HasValue)
                await SetSlotRegistrationStatus(status.Value);
        }));
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        // Awaits the cascading authentication state task; User stays null until it completes.
        User = (await AuthenticationStateTask).User;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Reloads on every parameter set, including re-renders by the parent that pass the same
        // SlotId.
        await Load();
    }

    /// <summary>
    /// This is async void because it is an event-handler override, so an exception from Load is
    /// caught here; the list stays as it was.
    /// </summary>
    public override async void OnNotifyDataChanged(object sender, EventArgs eventArgs)
    {
        try
        {
            await Load();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }


    private async Task Load()
    {
        // Replaces the whole list with the server's response. Exceptions from the GET go to the
        // caller; only OnNotifyDataChanged catches them.
        SlotRegistrations = await Http.GetFromJsonAsync<List<SlotRegistration>>($"api/slots/{SlotId}/slotregistrations");
        // Needed because the OnNotifyDataChanged path runs outside the component lifecycle and
        // would not otherwise re-render.
        StateHasChanged();
    }

    private async Task SetSlotRegistrationStatus(SlotStatus status)
    {
        // Interpolating the enum puts its name in the path, for example "Completed", followed by
        // the pilot id; the body is null. The list is not reloaded here.
        var response = await Http.PutAsJsonAsync($"api/slots/{SlotId}/{status}/{SelectedPilotId}", null);
        // Cleared before the response is checked, so the selection is dropped whether the PUT
        // succeeded or not.
        SelectedPilotId = null;

        if (!response.IsSuccessStatusCode)
        {
            // Only failures are reported; a successful PUT shows nothing until the list is
            // reloaded.
            ToastService.ShowToast("Failed to set the status.");
        }
    }

    private async Task HandleClick(MouseEventArgs t, string pilotId)
    {
        // Single throws if no registration or more than one has this PilotId. It runs before the
        // OnClickEnabled check, so it also runs for disabled clicks.
        var pilot = SlotRegistrations.Single(x => x.PilotId == pilotId);
        if (OnClickEnabled)
        {
            // Unapproved registrations open the status modal for anyone, and approved ones open it
            // only for Admin. Others see the already-approved notice instead.
            if (!pilot.ApprovedAt.HasValue || User.IsInRole("Admin"))
            {
                SelectedPilotId = pilotId;
                await FlightStatusModal.Show();
            }
            else
                await SlotAlreadyApprovedModal.Show();

        }
    }
}
