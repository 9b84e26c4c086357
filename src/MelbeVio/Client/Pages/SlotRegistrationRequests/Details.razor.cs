/*
 * Shows one pilot's pending slot sign-in and sign-out requests, grouped by date, and lets desk or
 * admin staff approve or decline a request through a modal. OnInitializedAsync loads the list from
 * api/slots/requests/{PilotId}. Clicking a row stores that request in SelectedSlotRegistration and
 * opens the modal, whose icon and header are built from that selection. Approve and Decline hide
 * the modal, send a PUT for the selected slot, then clear the list so the spinner shows while it
 * is fetched again. _slotRegistrationRequests drives three views: null shows a spinner, an empty
 * list shows "No open requests", and anything else shows the grouped list.
 */
using System.Net.Http.Json;
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Services;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Components.Web;

namespace MelbeVio.Client.Pages.SlotRegistrationRequests
{
  /// <summary>
  /// Only the Desk or Admin roles may open this page; nameof turns the Role members into the role
  /// strings, so renaming a member changes the required role.
  /// </summary>
  [Authorize(Roles = $"{nameof(Role.Desk)},{nameof(Role.Admin)}")]
  [Route("/slotregistrationrequests/{pilotId}")]
  [Layout(typeof(Shared.MainLayout))]
  public class Details : ComponentBase
  {
    [Inject] private HttpClient Http { get; set; } = null!;
    [Inject] private ToastService ToastService { get; set; } = null!;
    [Inject] private VibrationService VibrationService { get; set; } = null!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private AppState AppState { get; set; } = null!;
    [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; } = null!;


    /// <summary>
    /// Taken from the route segment and placed unchanged into both the GET and PUT URLs.
    /// </summary>
    [Parameter]
    public string PilotId { get; set; } = default!;
    /// <summary>
    /// Filled by the reference capture at sequence 66 once the first render completes, so the click
    /// handlers can use the null-forgiving operator only after the page is on screen.
    /// </summary>
    private Modal? ApproveModal;
    /// <summary>
    /// Set by HandleClick and cleared to null after an approve or decline; the modal's icon and
    /// header read it on each render.
    /// </summary>
    private SlotRegistration? SelectedSlotRegistration
    {
      get; set;
    } = default!;
    /// <summary>
    /// Null means loading or reloading, empty means nothing to approve, and non-empty means the
    /// list is shown.
    /// </summary>
    private List<SlotRegistration>? _slotRegistrationRequests = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.AddMarkupContent(0, "<div class=\"header-large-title mb-2\"><h1 class=\"title\">Slot Requests</h1>\n  <h4 class=\"subtitle\">A pilot would like to sign in or out on the following days.</h4></div>\n\n");
      builder.OpenElement(1, "div");
      builder.AddAttribute(2, "class", "section full mt-2");

      // Comparing the nullable bool to true keeps null apart from an empty list, which the else-if
      // below handles.
      if (_slotRegistrationRequests?.Any() == true)
      {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "section-title");
        // The heading takes the name from the first request, because every request in the list was
        // fetched for the same PilotId.
        builder.AddContent(5, _slotRegistrationRequests.First().Fullname);
        builder.CloseElement();

        // GroupBy keeps dates in the order they first appear in the server's list: requests on
        // days A, B, A give the heading A (two rows), then B.
        foreach (var group in _slotRegistrationRequests.GroupBy(x => x.Slot.Date))
        {
          builder.OpenElement(6, "div");
          builder.AddAttribute(7, "class", "listview-title");
          builder.AddContent(8, group.Key.ToShortDateWithDayString());
          builder.CloseElement();
          builder.AddMarkupContent(9, "\n      ");
          builder.OpenElement(10, "div");
          builder.AddAttribute(11, "class", "list-group");

          foreach (var request in group)
          {
            // Row icon colour: a sign-in with OnRequest set is purple, any other sign-in is green,
            // and every other request type is red.
            var isSignIn = request.RequestType == SlotRegistrationRequestType.SignIn;

            builder.OpenElement(12, "div");
            // foreach creates a new request variable on each pass, so each row's lambda passes its
            // own request to HandleClick.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => HandleClick(e, request)));
            builder.AddAttribute(14, "class", "list-group-item list-group-item-action d-flex align-items-center justify-content-between");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "d-flex justify-content-start align-items-center");
            builder.AddAttribute(17, "style", "line-height: 1rem !important; font-size:1.3rem");
            builder.OpenElement(18, "ion-icon");
            builder.AddAttribute(19, "class", "me-1 " + (isSignIn ? (request.OnRequest ? "text-purple" : "text-success") : "text-danger"));
            builder.AddAttribute(20, "name", isSignIn ? "log-in-outline" : "log-out-outline");
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n              ");
            builder.OpenElement(22, "span");
            builder.AddContent(23, request.Slot.Time.ToString("hh\\:mm"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
          }

          builder.CloseElement();
        }
      }
      else if (_slotRegistrationRequests?.Any() == false)
      {
        // Reached only once a fetch has finished and returned an empty list.
        builder.AddMarkupContent(24, "<ul class=\"listview simple-listview\"><li>\n        No open requests\n      </li></ul>");
      }
      else
      {
        // A null list means a fetch is still running, either the first load or the reload after an
        // approve or decline.
        builder.OpenElement(25, "ul");
        builder.AddAttribute(26, "class", "listview simple-listview");
        builder.OpenElement(27, "li");
        builder.AddAttribute(28, "style", "justify-content: center;");
        builder.OpenComponent<Shared.Spinner>(29);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
      }

      builder.CloseElement();
      builder.AddMarkupContent(30, "\n\n");
      // The modal is rendered in every state, including while loading, so ApproveModal is captured
      // on the first render.
      builder.OpenComponent<Modal>(31);
      builder.AddAttribute(32, "ChildContent", (RenderFragment)(modalBuilder =>
      {
        modalBuilder.OpenComponent<ModalIcon>(33);
        // The icon and header are separate methods, so they re-render from SelectedSlotRegistration
        // each time the modal is shown.
        modalBuilder.AddAttribute(34, "ChildContent", (RenderFragment)BuildModalIcon);
        modalBuilder.CloseComponent();
        modalBuilder.AddMarkupContent(37, "\n\n  ");
        modalBuilder.OpenComponent<ModalHeader>(38);
        modalBuilder.AddAttribute(39, "ChildContent", (RenderFragment)BuildModalHeader);
        modalBuilder.CloseComponent();
        modalBuilder.AddMarkupContent(47, "\n  ");
        modalBuilder.OpenComponent<ModalFooter>(48);
        modalBuilder.AddAttribute(49, "ChildContent", (RenderFragment)(footerBuilder =>
        {
          footerBuilder.OpenElement(50, "div");
          footerBuilder.AddAttribute(51, "class", "btn-list");

          footerBuilder.OpenElement(52, "button");
          footerBuilder.AddAttribute(53, "class", "btn btn-block");
          // The modal is hidden before the request is sent; hiding does not clear
          // SelectedSlotRegistration, which ApproveRequest and DeclineRequest still read.
          footerBuilder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
          {
            await ApproveModal!.Hide();
            await ApproveRequest();
          }));
          footerBuilder.AddMarkupContent(55, "\n        Approve\n      ");
          footerBuilder.CloseElement();
          footerBuilder.AddMarkupContent(56, "\n      ");

          footerBuilder.OpenElement(57, "button");
          footerBuilder.AddAttribute(58, "class", "btn btn-block");
          footerBuilder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
          {
            await ApproveModal!.Hide();
            await DeclineRequest();
          }));
          footerBuilder.AddMarkupContent(60, "\n        Decline\n      ");
          footerBuilder.CloseElement();
          footerBuilder.AddMarkupContent(61, "\n      ");

          footerBuilder.OpenElement(62, "button");
          footerBuilder.AddAttribute(63, "class", "btn btn-block btn-text-secondary");
          // Close only hides the modal; the selection stays set until the next row click replaces
          // it.
          footerBuilder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
          {
            await ApproveModal!.Hide();
          }));
          footerBuilder.AddMarkupContent(65, "\n        Close\n      ");
          footerBuilder.CloseElement();

          footerBuilder.CloseElement();
        }));
        modalBuilder.CloseComponent();
      }));
      // The reference capture comes after the ChildContent attribute and before CloseComponent,
      // where the render tree builder expects it.
      builder.AddComponentReferenceCapture(66, value => ApproveModal = (Modal)value);
      builder.CloseComponent();
    }

    private void BuildModalIcon(RenderTreeBuilder builder)
    {
      // Any value other than SignIn, including a null selection, falls through to the red close
      // badge.
      if (SelectedSlotRegistration?.RequestType == SlotRegistrationRequestType.SignIn)
      {
        builder.AddMarkupContent(35, "<span class=\"badge badge-indicator badge-success\" style=\"height:50px; width:50px; font-size:40px;\"><ion-icon name=\"checkmark-outline\"></ion-icon></span>");
        return;
      }

      builder.AddMarkupContent(36, "<span class=\"badge badge-indicator badge-danger\" style=\"height:50px; width:50px; font-size:40px;\"><ion-icon name=\"close-outline\"></ion-icon></span>");
    }

    private void BuildModalHeader(RenderTreeBuilder builder)
    {
      builder.AddContent(40, SelectedSlotRegistration?.FirstName);
      builder.AddContent(41, " would like to ");
      // With no selection the comparison is false, so the header text reads "sign out".
      builder.AddContent(42, SelectedSlotRegistration?.RequestType == SlotRegistrationRequestType.SignIn ? "sign in" : "sign out");
      builder.AddMarkupContent(43, " on\n    ");
      builder.AddContent(44, SelectedSlotRegistration?.Slot?.Date.ToShortDateString());
      builder.AddMarkupContent(45, " at\n    ");
      builder.AddContent(46, SelectedSlotRegistration?.Slot?.Time.ToString("hh\\:mm"));
    }

    protected override async Task OnInitializedAsync()
    {
      // Set before the await so the back control is enabled from the first render, while the
      // spinner is still showing.
      AppState.GoBackEnabled = true;
      _slotRegistrationRequests = await Http.GetFromJsonAsync<List<SlotRegistration>>($"api/slots/requests/{PilotId}");
    }

    private async Task HandleClick(MouseEventArgs t, SlotRegistration request)
    {
      // The selection is stored before Show so the modal's icon and header render for this
      // request.
      SelectedSlotRegistration = request;
      await ApproveModal!.Show();
    }

    private async Task ApproveRequest()
    {
      // The PUT body carries the decision and the request type; the slot and pilot are in the URL.
      UpdateSlotRegistrationRequest model = new()
      {
        Approved = true,
        Type = SelectedSlotRegistration!.RequestType,
      };
      await Http.PutAsJsonAsync($"api/slots/{SelectedSlotRegistration.SlotId}/requests/{PilotId}", model);
      SelectedSlotRegistration = null;
      // Clearing the list and rendering shows the spinner while the fresh list is fetched; the
      // second StateHasChanged then shows the new list.
      _slotRegistrationRequests = null;
      StateHasChanged();
      _slotRegistrationRequests = await Http.GetFromJsonAsync<List<SlotRegistration>>($"api/slots/requests/{PilotId}");
      StateHasChanged();
    }

    private async Task DeclineRequest()
    {
      // Same flow as ApproveRequest, with Approved set to false.
      UpdateSlotRegistrationRequest model = new()
      {
        Approved = false,
        Type = SelectedSlotRegistration!.RequestType
      };
      await Http.PutAsJsonAsync($"api/slots/{SelectedSlotRegistration.SlotId}/requests/{PilotId}", model);
      SelectedSlotRegistration = null;
      _slotRegistrationRequests = null;
      StateHasChanged();
      _slotRegistrationRequests = await Http.GetFromJsonAsync<List<SlotRegistration>>($"api/slots/requests/{PilotId}");
      StateHasChanged();
    }
  }
}
