/*
 * Shows one day's schedule: a date picker with previous, next and Today buttons, a tag list and a
 * slot list for that date, and three dialogs that open from header actions placed in AppState. The
 * date comes from the route, local storage or today and is kept in SelectedDate. It is passed to
 * TagList and SlotList as a bare date and formatted as yyyy-MM-dd in every API query. Changing the
 * date stores it and rebuilds the header actions, which depend on the user's Desk or Admin role
 * and on how the date compares with today. Closing either pilot dialog refreshes the slot list so
 * server changes appear.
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
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Security.Claims;

namespace MelbeVio.Client.Pages;

/// <summary>
/// The page opens either with no date, letting OnParametersSetAsync choose one, or with a route
/// date bound to SelectedDate through the datetime constraint.
/// </summary>
[Authorize]
[Route("/day")]
[Route("/day/{SelectedDate:datetime}")]
[Layout(typeof(MainLayout))]
public class Day : ComponentBase
{
  /// <summary>
  /// This token is added as a valueless attribute to each element, so the page's scoped CSS rules
  /// match them. The markup strings below carry the same token inline.
  /// </summary>
  private const string CssScope = "b-kf376zja54";

  /// <summary>
  /// Awaited in OnParametersSetAsync to fill User, whose roles decide which header actions
  /// UpdateHeaderActions adds.
  /// </summary>
  [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
  public ClaimsPrincipal User { get; set; }

  [Inject] private HttpClient Http { get; set; }
  [Inject] private ToastService ToastService { get; set; }
  [Inject] private VibrationService VibrationService { get; set; }
  [Inject] private ILocalStorageService LocalStorage { get; set; }
  [Inject] private NavigationManager Navigation { get; set; }
  [Inject] private AppState AppState { get; set; }
  [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; }

  private bool IsSaving { get; set; }
  /// <summary>
  /// Id of the pilot picked in the Update pilots dialog. It is sent as pilotId in every
  /// registration request, and while it is null or empty the dialog shows no slot list.
  /// </summary>
  private string SelectedPilot { get; set; }
  private string SelectedLeadPilot { get; set; }
  /// <summary>
  /// Keys are pilot ids used as option values and values are the option text. Both dictionaries
  /// start empty, so the option loops render only the placeholder before loading.
  /// </summary>
  private Dictionary<string, string> Pilots { get; set; } = [];
  private Dictionary<string, string> LeadPilots { get; set; } = [];
  private Modal FlightStatusModal { get; set; }
  private SlotList SlotList { get; set; }

  [Parameter] public DateTime? SelectedDate { get; set; }
  /// <summary>
  /// The selected pilot's slots for the date. Null means not loaded yet, and the Update pilots
  /// dialog shows a spinner while a pilot is selected and this is null.
  /// </summary>
  private List<SlimSlot> Slots { get; set; }

  /// <summary>
  /// The integer given to each builder call is a sequence number the renderer uses to match output
  /// between renders. Each number belongs to a fixed place in this method; inside the foreach loops
  /// the same numbers repeat once per item.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "section full mt-2");
    builder.AddAttribute(2, CssScope);
    builder.OpenElement(3, "div");
    builder.AddAttribute(4, "class", "d-flex justify-content-between align-items-center");
    builder.AddAttribute(5, CssScope);
    builder.AddMarkupContent(6, "<div class=\"section-title\" b-kf376zja54>Day</div>\n    ");
    builder.OpenElement(7, "button");
    builder.AddAttribute(8, "class", "btn btn-link btn-icon btn-text-secondary me-4");
    // Goes through OnSelectedDateChanged rather than assigning SelectedDate, so the choice is also
    // stored and the header actions are rebuilt.
    builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnSelectedDateChanged(DateTime.Today)));
    builder.AddAttribute(10, CssScope);
    builder.AddMarkupContent(11, "\n      Today\n    ");
    builder.CloseElement();
    builder.CloseElement();
    builder.AddMarkupContent(12, "\n  ");
    builder.OpenElement(13, "div");
    builder.AddAttribute(14, "class", "d-flex align-items-center");
    builder.AddAttribute(15, CssScope);
    builder.OpenElement(16, "button");
    builder.AddAttribute(17, "class", "btn btn-icon btn-text-secondary");
    // Moves back one day, so a selected date of Friday becomes Thursday. A null SelectedDate would
    // pass null, which the handler turns into today.
    builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnSelectedDateChanged(SelectedDate?.AddDays(-1))));
    builder.AddAttribute(19, CssScope);
    builder.AddMarkupContent(20, "<ion-icon name=\"chevron-back-outline\" b-kf376zja54></ion-icon>");
    builder.CloseElement();
    builder.AddMarkupContent(21, "\n    ");
    builder.OpenElement(22, "div");
    builder.AddAttribute(23, "class", "form-group boxed");
    builder.AddAttribute(24, CssScope);
    builder.OpenComponent<InputDate<DateTime?>>(25);
    builder.AddComponentParameter(26, "class", "form-control");
    builder.AddComponentParameter(27, "Value", SelectedDate);
    builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => OnSelectedDateChanged(value)));
    // InputDate needs ValueExpression to identify the bound field. The value itself only changes
    // through OnSelectedDateChanged.
    builder.AddComponentParameter(29, "ValueExpression", (Expression<Func<DateTime?>>)(() => SelectedDate));
    builder.CloseComponent();
    builder.CloseElement();
    builder.AddMarkupContent(30, "\n    ");
    builder.OpenElement(31, "button");
    builder.AddAttribute(32, "class", "btn btn-icon btn-text-secondary");
    builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnSelectedDateChanged(SelectedDate?.AddDays(1))));
    builder.AddAttribute(34, CssScope);
    builder.AddMarkupContent(35, "<ion-icon name=\"chevron-forward-outline\" b-kf376zja54></ion-icon>");
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();
    builder.AddMarkupContent(36, "\n\n");

    builder.OpenElement(37, "div");
    builder.AddAttribute(38, "class", "section mt-2");
    builder.AddAttribute(39, CssScope);
    builder.AddMarkupContent(40, "<div class=\"section-title\" b-kf376zja54>Tags</div>\n  ");
    builder.OpenComponent<TagList>(41);
    // Passes the date with its time part removed, so the child receives midnight of the selected
    // day.
    builder.AddComponentParameter(42, "Date", SelectedDate?.Date);
    builder.CloseComponent();
    builder.CloseElement();
    builder.AddMarkupContent(43, "\n\n");

    builder.OpenElement(44, "div");
    builder.AddAttribute(45, "class", "section full mt-2");
    builder.AddAttribute(46, CssScope);
    builder.OpenComponent<SlotList>(47);
    builder.AddComponentParameter(48, "Date", SelectedDate?.Date);
    // Stores the SlotList instance for RefreshSlotList to call; the field is null until the first
    // render.
    builder.AddComponentReferenceCapture(49, value => SlotList = (SlotList)value);
    builder.CloseComponent();
    builder.CloseElement();
    builder.AddMarkupContent(50, "\n\n");

    builder.OpenComponent<Modal>(51);
    builder.AddAttribute(52, "ChildContent", (RenderFragment)(modal =>
    {
      modal.OpenComponent<ModalIcon>(53);
      modal.AddAttribute(54, "ChildContent", (RenderFragment)(icon =>
      {
        icon.AddMarkupContent(55, "<span class=\"badge badge-indicator\" style=\"height:50px; width:50px; font-size:40px;\" b-kf376zja54>\n      🪂\n    </span>");
      }));
      modal.CloseComponent();
      modal.AddMarkupContent(56, "\n  ");
      modal.OpenComponent<ModalHeader>(57);
      modal.AddAttribute(58, "ChildContent", (RenderFragment)(header =>
      {
        header.AddContent(59, "Set status for all slots to:");
      }));
      modal.CloseComponent();
      modal.AddMarkupContent(60, "\n  ");
      modal.OpenComponent<ModalFooter>(61);
      modal.AddAttribute(62, "ChildContent", (RenderFragment)(footer =>
      {
        footer.OpenElement(63, "div");
        footer.AddAttribute(64, "class", "btn-list");
        footer.AddAttribute(65, CssScope);
        footer.OpenElement(66, "button");
        footer.AddAttribute(67, "class", "btn btn-block btn-text-danger");
        footer.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
          // The dialog is hidden before the PUT starts, so it does not stay open while the request
          // and the slot list refresh run.
          await FlightStatusModal.Hide();
          await SetStatus(SlotStatus.NoPax);
        }));
        footer.AddAttribute(69, CssScope);
        footer.AddMarkupContent(70, "\n        No pax\n      ");
        footer.CloseElement();
        footer.AddMarkupContent(71, "\n      ");
        footer.OpenElement(72, "button");
        footer.AddAttribute(73, "class", "btn btn-block btn-text-danger");
        footer.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
          await FlightStatusModal.Hide();
          await SetStatus(SlotStatus.BadWeather);
        }));
        footer.AddAttribute(75, CssScope);
        footer.AddMarkupContent(76, "\n        Bad\n        weather\n      ");
        footer.CloseElement();
        footer.AddMarkupContent(77, "\n      ");
        footer.OpenElement(78, "button");
        footer.AddAttribute(79, "class", "btn btn-block btn-text-secondary");
        footer.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await FlightStatusModal.Hide()));
        footer.AddAttribute(81, CssScope);
        footer.AddMarkupContent(82, "\n        Close\n      ");
        footer.CloseElement();
        footer.CloseElement();
      }));
      modal.CloseComponent();
    }));
    // Sets FlightStatusModal, which the Update Slot Statuses header action shows when clicked.
    builder.AddComponentReferenceCapture(83, value => FlightStatusModal = (Modal)value);
    builder.CloseComponent();
    builder.AddMarkupContent(84, "\n\n");

    builder.OpenComponent<BasicModal>(85);
    builder.AddComponentParameter(86, "Title", "Set Lead Pilot");
    // Opening the dialog fetches the current lead pilot and the choices. Closing it refreshes the
    // slot list.
    builder.AddComponentParameter(87, "OnShow", EventCallback.Factory.Create(this, new Func<Task>(LoadLeadPilots)));
    builder.AddComponentParameter(88, "OnHide", EventCallback.Factory.Create(this, new Func<Task>(RefreshSlotList)));
    builder.AddAttribute(89, "ChildContent", (RenderFragment)(content =>
    {
      content.AddMarkupContent(90, "<div class=\"section mt-2\" b-kf376zja54><div class=\"alert alert-primary\" b-kf376zja54>\n        Please select the pilot who will be leading the team for the day. The lead pilot will have the highest priority on every slot.\n      </div></div>\n\n  ");
      content.OpenElement(91, "div");
      content.AddAttribute(92, "class", "section");
      content.AddAttribute(93, CssScope);
      content.OpenElement(94, "div");
      content.AddAttribute(95, "class", "form-group boxed");
      content.AddAttribute(96, CssScope);
      content.OpenElement(97, "div");
      content.AddAttribute(98, "class", "input-wrapper");
      content.AddAttribute(99, CssScope);
      content.AddMarkupContent(100, "<label class=\"label\" for=\"pilot\" b-kf376zja54>Lead Pilot</label>\n        ");
      content.OpenComponent<InputSelect<string>>(101);
      content.AddComponentParameter(102, "class", "form-control");
      content.AddComponentParameter(103, "id", "pilot");
      content.AddComponentParameter(104, "Value", SelectedLeadPilot);
      content.AddComponentParameter(105, "ValueChanged", EventCallback.Factory.Create<string>(this, value => LeadPilotChanged(value)));
      content.AddComponentParameter(106, "ValueExpression", (Expression<Func<string>>)(() => SelectedLeadPilot));
      content.AddAttribute(107, "ChildContent", (RenderFragment)(options =>
      {
        // The empty-valued placeholder is the option that is selected while SelectedLeadPilot is
        // null or empty.
        options.AddMarkupContent(108, "<option value b-kf376zja54>Select a lead pilot...</option>");
        foreach (var pilot in LeadPilots)
        {
          options.OpenElement(109, "option");
          options.AddAttribute(110, "value", pilot.Key);
          options.AddAttribute(111, CssScope);
          options.AddContent(112, pilot.Value);
          options.CloseElement();
        }
      }));
      content.CloseComponent();
      content.CloseElement();
      content.CloseElement();
      content.CloseElement();
    }));
    builder.AddComponentReferenceCapture(113, value => SetLeadPilotModal = (BasicModal)value);
    builder.CloseComponent();
    builder.AddMarkupContent(114, "\n\n");

    builder.OpenComponent<BasicModal>(115);
    builder.AddComponentParameter(116, "Title", "Update pilots");
    // Opening the dialog reloads the pilot list and clears the previous choice. Closing it
    // refreshes the slot list so registration changes show on the page.
    builder.AddComponentParameter(117, "OnShow", EventCallback.Factory.Create(this, new Func<Task>(LoadPilots)));
    builder.AddComponentParameter(118, "OnHide", EventCallback.Factory.Create(this, new Func<Task>(RefreshSlotList)));
    builder.AddAttribute(119, "ChildContent", (RenderFragment)(content =>
    {
      content.OpenElement(120, "div");
      content.AddAttribute(121, "class", "section");
      content.AddAttribute(122, CssScope);
      content.OpenElement(123, "div");
      content.AddAttribute(124, "class", "form-group boxed");
      content.AddAttribute(125, CssScope);
      content.OpenElement(126, "div");
      content.AddAttribute(127, "class", "input-wrapper");
      content.AddAttribute(128, CssScope);
      content.AddMarkupContent(129, "<label class=\"label\" for=\"pilot\" b-kf376zja54>Pilot</label>\n        ");
      content.OpenComponent<InputSelect<string>>(130);
      content.AddComponentParameter(131, "class", "form-control");
      content.AddComponentParameter(132, "id", "pilot");
      content.AddComponentParameter(133, "Value", SelectedPilot);
      content.AddComponentParameter(134, "ValueChanged", EventCallback.Factory.Create<string>(this, value => PilotChanged(value)));
      content.AddComponentParameter(135, "ValueExpression", (Expression<Func<string>>)(() => SelectedPilot));
      content.AddAttribute(136, "ChildContent", (RenderFragment)(options =>
      {
        options.AddMarkupContent(137, "<option value b-kf376zja54>Select a pilot...</option>");
        foreach (var pilot in Pilots)
        {
          options.OpenElement(138, "option");
          options.AddAttribute(139, "value", pilot.Key);
          options.AddAttribute(140, CssScope);
          options.AddContent(141, pilot.Value);
          options.CloseElement();
        }
      }));
      content.CloseComponent();
      content.CloseElement();
      content.CloseElement();
      content.CloseElement();
      content.AddMarkupContent(142, "\n\n  ");
      content.OpenElement(143, "div");
      content.AddAttribute(144, "class", "section full mt-1");
      content.AddAttribute(145, CssScope);
      // The dialog has three states: the switch list once a pilot is chosen and the slots are
      // loaded, a spinner once a pilot is chosen but Slots is null, and nothing before a pilot is
      // chosen.
      if (Slots != null && !string.IsNullOrEmpty(SelectedPilot))
      {
        content.OpenElement(146, "ul");
        content.AddAttribute(147, "class", "listview simple-listview");
        content.AddAttribute(148, CssScope);
        foreach (var slot in Slots)
        {
          content.OpenElement(149, "li");
          content.AddAttribute(150, CssScope);
          content.OpenElement(151, "div");
          content.AddAttribute(152, "class", "d-flex align-items-center");
          content.AddAttribute(153, CssScope);
          content.OpenElement(154, "span");
          content.AddAttribute(155, "class", "slot-time");
          content.AddAttribute(156, CssScope);
          // The colon is escaped so it prints as a literal, so a time of 9:05 shows as 09:05.
          content.AddContent(157, slot.Time.ToString("hh\\:mm"));
          content.CloseElement();
          // OnRequest is checked first, so an on-request slot shows only that badge whatever its
          // RequestType is.
          if (slot.OnRequest)
          {
            content.AddMarkupContent(158, "<span class=\"small badge badge-onrequest ms-2\" b-kf376zja54>On request</span>");
          }
          else if (slot.RequestType == SlotRegistrationRequestType.SignIn)
          {
            content.AddMarkupContent(159, "<ion-icon class=\"ms-1 text-success\" name=\"log-in-outline\" b-kf376zja54></ion-icon>\n                ");
            content.AddMarkupContent(160, "<span b-kf376zja54>\n                  Sign in request\n                </span>");
          }
          else if (slot.RequestType == SlotRegistrationRequestType.SignOut)
          {
            content.AddMarkupContent(161, "<ion-icon class=\"ms-1 text-danger\" name=\"log-out-outline\" b-kf376zja54></ion-icon>\n                ");
            content.AddMarkupContent(162, "<span b-kf376zja54>\n                  Sign out request\n                </span>");
          }
          content.CloseElement();
          content.AddMarkupContent(163, "\n            ");
          content.OpenElement(164, "div");
          content.AddAttribute(165, "class", "form-check form-switch");
          content.AddAttribute(166, CssScope);
          content.OpenElement(167, "input");
          content.AddAttribute(168, "class", "form-check-input");
          content.AddAttribute(169, "type", "checkbox");
          // The label below uses the same id in its for attribute, tying the styled switch label
          // to this checkbox.
          content.AddAttribute(170, "id", "signed-in-" + slot.Id);
          // The switch is checked when any slot in the list with this Id is registered.
          content.AddAttribute(171, "checked", Slots.Any(x => x.IsRegistered && x.Id == slot.Id));
          // Each loop pass captures its own slot, so the handler receives the Id of the row whose
          // switch changed.
          content.AddAttribute(172, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs args) => OnSignInSlotChanged(args, slot.Id)));
          content.AddAttribute(173, CssScope);
          content.CloseElement();
          content.AddMarkupContent(174, "\n              ");
          content.OpenElement(175, "label");
          content.AddAttribute(176, "class", " form-check-label");
          content.AddAttribute(177, "for", "signed-in-" + slot.Id);
          content.AddAttribute(178, CssScope);
          content.CloseElement();
          content.CloseElement();
          content.CloseElement();
        }
        content.CloseElement();
      }
      else if (Slots == null && !string.IsNullOrEmpty(SelectedPilot))
      {
        content.OpenElement(179, "div");
        content.AddAttribute(180, "class", "pt-2 pb-1");
        content.AddAttribute(181, CssScope);
        content.OpenComponent<Spinner>(182);
        content.CloseComponent();
        content.CloseElement();
      }
      content.CloseElement();
    }));
    builder.AddComponentReferenceCapture(183, value => UpdatePilotsModal = (BasicModal)value);
    builder.CloseComponent();
  }

  /// <summary>
  /// The authentication state is awaited first because UpdateHeaderActions reads the user's roles.
  /// Runs on every parameter change, as the router reuses the page when only the route date changes.
  /// </summary>
  protected override async Task OnParametersSetAsync()
  {
    User = (await AuthenticationStateTask).User;

    // The route date wins. Without one, the last date stored in local storage is used, and without
    // that, today. For example, opening /day after choosing the next day earlier returns to the
    // next day.
    SelectedDate ??= (await LocalStorage.GetItemAsync<DateTime?>("selectedDate_Day")) ?? DateTime.Today;

    UpdateHeaderActions();
  }

  private void UpdateHeaderActions()
  {
    // The actions from the previous date are removed first; otherwise every date change would add
    // duplicates to the header.
    AppState.ClearRightNavigationItem();

    if (User.IsInRole("Desk") || User.IsInRole("Admin"))
    {
      // Covers every past date, today and tomorrow. A date two days ahead gets no status action,
      // and a null date fails the lifted comparison.
      if (SelectedDate?.Date <= DateTime.Today.AddDays(1).Date)
      {
        AppState.AddRightNavigationItem(new RightNavigationActionItem()
        {
          Text = "Update Slot Statuses",
          Icon = "checkmark-circle-outline",
          OnClickFunction = () => FlightStatusModal.Show()
        });
      }

      // Past dates get neither pilot action, so today and tomorrow are the only days that show all
      // three actions.
      if (SelectedDate?.Date >= DateTime.Today.Date)
      {
        AppState.AddRightNavigationItem(new RightNavigationActionItem()
        {
          Text = "Set Lead Pilot",
          Icon = "star-outline",
          OnClickFunction = () => SetLeadPilotModal.Show()
        });

        AppState.AddRightNavigationItem(new RightNavigationActionItem()
        {
          Text = "Update Pilots",
          Icon = "people-outline",
          OnClickFunction = () => UpdatePilotsModal.Show()
        });
      }
    }
  }

  private async Task OnSelectedDateChanged(DateTime? value)
  {
    // A cleared input falls back to today without writing storage; the header actions are rebuilt
    // for today.
    if (value is null)
    {
      SelectedDate = DateTime.Today;
      UpdateHeaderActions();
      return;
    }

    // Uses the same key that OnParametersSetAsync reads, so the date survives leaving and
    // reopening the page without a route date.
    await LocalStorage.SetItemAsync("selectedDate_Day", value);

    SelectedDate = value;

    UpdateHeaderActions();
  }

  private async Task PilotChanged(string value)
  {
    // Clearing Slots and rendering at once swaps the switch list for the spinner while the new
    // pilot's registrations load.
    Slots = null;
    SelectedPilot = value;
    StateHasChanged();

    await LoadSlotRegistrations();
  }

  private async Task LeadPilotChanged(string value)
  {
    Slots = null;
    SelectedLeadPilot = value;
    StateHasChanged();

    // The lead pilot's id and the date go in the query string with an empty body. The dialog is
    // hidden only after the POST has finished.
    await Http.PostAsync("/api/pilots/lead?date=" + SelectedDate.Value.ToString("yyyy-MM-dd") + "&pilotId=" + SelectedLeadPilot, null);
    await SetLeadPilotModal.Hide();

    // Reloads the registrations of the pilot selected in the Update pilots dialog, replacing the
    // Slots list cleared above.
    await LoadSlotRegistrations();
  }

  private async Task SetStatus(SlotStatus status)
  {
    // The enum value is written into the path by name, for example NoPax or BadWeather, and the
    // PUT body is empty. Every slot on the date gets that status, and the slot list is then
    // refreshed so the new statuses appear.
    await Http.PutAsJsonAsync<int?>($"api/slots/all/{status}?date={SelectedDate.Value.ToString("yyyy-MM-dd")}", null);

    await RefreshSlotList();
  }

  private async Task LoadPilots()
  {
    // Clearing the previous choice before the fetch makes the dialog open on the placeholder with
    // no slot list.
    SelectedPilot = null;
    StateHasChanged();

    Pilots = await Http.GetFromJsonAsync<Dictionary<string, string>>("/api/pilots");
    StateHasChanged();
  }

  private async Task LoadLeadPilots()
  {
    // The current lead pilot comes back as a plain string and becomes the select's value. A render
    // follows each of the two fetches, so the current value is set before the options arrive.
    SelectedLeadPilot = await Http.GetStringAsync("/api/pilots/lead?date=" + SelectedDate.Value.ToString("yyyy-MM-dd"));
    StateHasChanged();

    LeadPilots = await Http.GetFromJsonAsync<Dictionary<string, string>>("/api/pilots/leads?date=" + SelectedDate.Value.ToString("yyyy-MM-dd"));
    StateHasChanged();
  }

  private async Task LoadSlotRegistrations()
  {
    // Both the pilot id and the date go into the query. The result replaces Slots, and the render
    // after the calling handler finishes replaces the spinner with the switches.
    Slots = await Http.GetFromJsonAsync<List<SlimSlot>>($"/api/slotregistrations?pilotId={SelectedPilot}&date={SelectedDate.Value.ToString("yyyy-MM-dd")}");
  }

  private async Task RefreshSlotList()
  {
    // Asks the SlotList child to reload itself, so changes made through the dialogs or SetStatus
    // appear without leaving the page.
    await SlotList.Refresh();
  }

  /// <summary>
  /// The switch state is sent straight to the server. A checked switch adds the registration and an
  /// unchecked one removes it; if the server refuses, the pilot's registrations are loaded again.
  /// </summary>
  private async void OnSignInSlotChanged(ChangeEventArgs args, Guid slotId)
  {
    HttpResponseMessage response;
    // The checkbox reports its new checked state, which is read as a bool to choose between adding
    // and removing.
    if (Convert.ToBoolean(args.Value))
    {
      response = await Http.PostAsync($"/api/slotregistrations?pilotId={SelectedPilot}&slotId={slotId}", null);
    }
    else
    {
      response = await Http.DeleteAsync($"/api/slotregistrations?pilotId={SelectedPilot}&slotId={slotId}");
    }

    if (!response.IsSuccessStatusCode)
    {
      ToastService.ShowToast("Failed to update the pilot's slot.");
      // Reloading through PilotChanged clears Slots, shows the spinner and fetches again, so each
      // switch goes back to the server's state.
      await PilotChanged(SelectedPilot);
      StateHasChanged();
    }
  }

  [Inject] private IJSRuntime JSRuntime { get; set; }
  /// <summary>
  /// Set by reference capture during rendering and shown by the Update Pilots header action.
  /// </summary>
  private BasicModal UpdatePilotsModal;
  /// <summary>
  /// Set by reference capture; shown by the Set Lead Pilot header action and hidden by
  /// LeadPilotChanged after the POST.
  /// </summary>
  private BasicModal SetLeadPilotModal;
}
