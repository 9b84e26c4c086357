/*
 * Shows three cards of flight statistics (flights this month, flights this year and the next work
 * day) plus a dialog for confirming tomorrow's workday. The statistics field is the shared state:
 * it starts null, is filled by the GET to api/flights/stats on initialization, is refetched when a
 * data change is reported, and is refetched again after a confirmation. Each card shows a spinner
 * while it is null. The dialog's Modal instance is captured during rendering and later shown or
 * hidden from click handlers. Confirming hides the dialog, sends the PUT and refetches, after
 * which the card reflects the server's confirmed flag.
 */
using System;
using System.Threading.Tasks;
using MelbeVio.Shared;
using CurrieTechnologies.Razor.Vibration;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Net.Http;
using NodaTime;
using MelbeVio.Client.Components.Framework;

namespace MelbeVio.Client.Components;

public class Statistics : DataComponent
{
  #region Inject

  /// <summary>
  /// Relative paths such as api/flights/stats resolve against this client's base address.
  /// </summary>
  [Inject] HttpClient Http { get; set; }
  [Inject] Services.ToastService ToastService { get; set; }
  [Inject] VibrationService VibrationService { get; set; }
  [Inject] ILocalStorageService LocalStorage { get; set; }
  [Inject] NavigationManager Navigation { get; set; }
  [Inject] MelbeVio.Client.Services.AppState AppState { get; set; }
  [Inject] IWebAssemblyHostEnvironment HostEnvironment { get; set; }

  #endregion

  /// <summary>
  /// Must match the attribute name typed literally into the markup strings below. It is added as a
  /// bare attribute so scoped styles reach elements built in code as well as those in markup.
  /// Changing one without the other splits the styling.
  /// </summary>
  private const string CssScope = "b-twejtqfqd4";

  /// <summary>
  /// Null means not yet loaded, and each card then shows the Spinner. A response body of JSON null
  /// also leaves it null, so the spinners stay.
  /// </summary>
  private FlightStatisticV2 statistics = null;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "wide-block pt-2 pb-2");
    builder.AddAttribute(2, CssScope);

    // first row: monthly and yearly counts
    builder.OpenElement(3, "div");
    builder.AddAttribute(4, "class", "row");
    builder.AddAttribute(5, CssScope);

    builder.OpenElement(6, "div");
    builder.AddAttribute(7, "class", "col");
    builder.AddAttribute(8, CssScope);
    builder.OpenElement(9, "div");
    builder.AddAttribute(10, "class", "card product-card");
    builder.AddAttribute(11, CssScope);
    builder.OpenElement(12, "div");
    builder.AddAttribute(13, "class", "card-body");
    builder.AddAttribute(14, CssScope);
    if (statistics == null)
    {
      builder.OpenComponent<MelbeVio.Client.Shared.Spinner>(15);
      builder.CloseComponent();
    }
    else
    {
      builder.OpenElement(16, "h1");
      builder.AddAttribute(17, CssScope);
      builder.AddContent(18, statistics.Month);
      builder.CloseElement();
    }
    // The title sits outside the if, so it shows under the spinner as well as under the number.
    builder.AddMarkupContent(19, "<h2 class=\"title\" b-twejtqfqd4>Flights this month</h2>");
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();

    builder.AddMarkupContent(20, "\n    ");

    builder.OpenElement(21, "div");
    builder.AddAttribute(22, "class", "col");
    builder.AddAttribute(23, CssScope);
    builder.OpenElement(24, "div");
    builder.AddAttribute(25, "class", "card product-card");
    builder.AddAttribute(26, CssScope);
    builder.OpenElement(27, "div");
    builder.AddAttribute(28, "class", "card-body");
    builder.AddAttribute(29, CssScope);
    if (statistics == null)
    {
      builder.OpenComponent<MelbeVio.Client.Shared.Spinner>(30);
      builder.CloseComponent();
    }
    else
    {
      builder.OpenElement(31, "h1");
      builder.AddAttribute(32, CssScope);
      builder.AddContent(33, statistics.Year);
      builder.CloseElement();
    }
    builder.AddMarkupContent(34, "<h2 class=\"title\" b-twejtqfqd4>Flights this year</h2>");
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();

    builder.CloseElement();

    builder.AddMarkupContent(35, "\n  ");

    // second row: next work day
    builder.OpenElement(36, "div");
    builder.AddAttribute(37, "class", "row mt-2");
    builder.AddAttribute(38, CssScope);
    builder.OpenElement(39, "div");
    builder.AddAttribute(40, "class", "col");
    builder.AddAttribute(41, CssScope);
    builder.OpenElement(42, "div");
    builder.AddAttribute(43, "class", "card product-card");
    builder.AddAttribute(44, CssScope);
    builder.OpenElement(45, "div");
    builder.AddAttribute(46, "class", "card-body");
    builder.AddAttribute(47, CssScope);

    // There are three cases. While loading, the spinner shows. A next signed-in date whose Date
    // has a value shows the date block. A missing NextSignedInDate, or one with no Date, falls
    // through to the Not signed in text.
    if (statistics == null)
    {
      builder.OpenComponent<MelbeVio.Client.Shared.Spinner>(48);
      builder.CloseComponent();
    }
    else if (statistics.NextSignedInDate != null && statistics.NextSignedInDate.Date.HasValue)
    {
      var nextDay = statistics.NextSignedInDate;

      builder.OpenElement(49, "div");
      builder.AddAttribute(50, "class", "d-flex justify-content-between");
      builder.AddAttribute(51, CssScope);

      builder.OpenElement(52, "div");
      builder.AddAttribute(53, CssScope);
      builder.OpenElement(54, "h1");
      builder.AddAttribute(55, "class", "mb-0");
      builder.AddAttribute(56, CssScope);
      builder.AddContent(57, nextDay.Date.ToShortDateString());
      builder.CloseElement();
      // Each slot time becomes a badge. The hh\:mm format takes only the hours component, so 14 h
      // 30 min shows 14:30, and a span of 1 day 2 h shows 02:00.
      foreach (TimeSpan slotTime in nextDay.Times)
      {
        builder.OpenElement(58, "span");
        builder.AddAttribute(59, "class", "small badge badge-slot-time badge-success me-1");
        builder.AddAttribute(60, CssScope);
        builder.AddContent(61, slotTime.ToString("hh\\:mm"));
        builder.CloseElement();
      }
      builder.CloseElement();

      // The confirm area appears only when the next day is tomorrow: a check indicator once the
      // server reports the day confirmed, otherwise a button that opens the dialog. For later days
      // the right side stays empty.
      if (nextDay.IsTomorrow)
      {
        if (statistics.IsNextSignedInDateConfirmed)
        {
          builder.AddMarkupContent(62, "<span class=\"badge badge-indicator badge-success\" style=\"height:40px; width:40px; font-size:30px;\" b-twejtqfqd4><ion-icon name=\"checkmark-outline\" b-twejtqfqd4></ion-icon></span>");
        }
        else
        {
          builder.OpenElement(63, "button");
          builder.AddAttribute(64, "class", "btn btn-icon btn-success");
          builder.AddAttribute(65, "style", "width: unset; padding: 6px;");
          // The lambda reads workdayConfirmationModal at click time, and by then the reference
          // capture below has set it, since capture completes with the render that shows the
          // button.
          builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await workdayConfirmationModal.Show()));
          builder.AddAttribute(67, CssScope);
          builder.AddMarkupContent(68, "<ion-icon name=\"checkmark-circle-outline\" b-twejtqfqd4></ion-icon>\n                      ");
          builder.AddMarkupContent(69, "<span class=\"ms-1\" b-twejtqfqd4>Confirm</span>");
          builder.CloseElement();
        }
      }

      builder.CloseElement();
    }
    else
    {
      builder.AddMarkupContent(70, "<h1 b-twejtqfqd4>Not signed in</h1>");
    }

    builder.AddMarkupContent(71, "<h2 class=\"title\" b-twejtqfqd4>Your next work day</h2>");
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();

    builder.CloseElement();

    builder.AddMarkupContent(72, "\n\n");

    // confirmation dialog
    builder.OpenComponent<Modal>(73);
    builder.AddAttribute(74, "ChildContent", (RenderFragment)(modal =>
    {
      modal.OpenComponent<ModalIcon>(75);
      modal.AddAttribute(76, "ChildContent", (RenderFragment)(icon =>
      {
        icon.AddMarkupContent(77, "<span class=\"badge badge-indicator badge-success\" style=\"height:50px; width:50px; font-size:40px;\" b-twejtqfqd4><ion-icon name=\"checkmark-outline\" b-twejtqfqd4></ion-icon></span>");
      }));
      modal.CloseComponent();

      modal.AddMarkupContent(78, "\n  ");

      modal.OpenComponent<ModalHeader>(79);
      modal.AddAttribute(80, "ChildContent", (RenderFragment)(header =>
      {
        header.AddContent(81, "Workday Confirmation");
      }));
      modal.CloseComponent();

      modal.AddMarkupContent(82, "\n  ");

      modal.OpenComponent<ModalBody>(83);
      modal.AddAttribute(84, "ChildContent", (RenderFragment)(body =>
      {
        body.AddMarkupContent(85, "\n    You are on duty tomorrow. Please confirm your workday by checking the flights your are signed in to.\n  ");
      }));
      modal.CloseComponent();

      modal.AddMarkupContent(86, "\n  ");

      modal.OpenComponent<ModalFooter>(87);
      modal.AddAttribute(88, "ChildContent", (RenderFragment)(footer =>
      {
        footer.OpenElement(89, "div");
        footer.AddAttribute(90, "class", "btn-inline");
        footer.AddAttribute(91, CssScope);

        footer.OpenElement(92, "button");
        footer.AddAttribute(93, "class", "btn btn-block btn-text-secondary");
        // Close only hides the dialog; nothing is sent.
        footer.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await workdayConfirmationModal.Hide()));
        footer.AddAttribute(95, CssScope);
        footer.AddMarkupContent(96, "\n        Close\n      ");
        footer.CloseElement();

        footer.AddMarkupContent(97, "\n      ");

        footer.OpenElement(98, "button");
        footer.AddAttribute(99, "class", "btn btn-block btn-text-success");
        // Hides the dialog first, then confirms. Because this is an EventCallback on this
        // component, a re-render follows once the task finishes, so the card then shows the
        // refetched confirmed state.
        footer.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
          await workdayConfirmationModal.Hide();
          await ConfirmWorkday();
        }));
        footer.AddAttribute(101, CssScope);
        footer.AddMarkupContent(102, "\n        Confirm\n      ");
        footer.CloseElement();

        footer.CloseElement();
      }));
      modal.CloseComponent();
    }));
    // Stores the Modal instance for the click handlers; the field stays null until this first runs
    // after rendering.
    builder.AddComponentReferenceCapture(103, component => workdayConfirmationModal = (Modal)component);
    builder.CloseComponent();
  }

  /// <summary>
  /// Unlike OnNotifyDataChanged, this method does not catch a failed fetch, so statistics stays
  /// null.
  /// </summary>
  protected override async Task OnInitializedAsync()
  {
    statistics = await Http.GetFromJsonAsync<FlightStatisticV2>("api/flights/stats");
  }

  /// <summary>
  /// This is a plain event handler, not an EventCallback, so no automatic render follows it.
  /// StateHasChanged pushes the refetched data to the UI. A failed fetch is caught here, as no
  /// caller awaits this, and the statistics stay as they were.
  /// </summary>
  public override async void OnNotifyDataChanged(object sender, EventArgs eventArgs)
  {
    try
    {
      statistics = await Http.GetFromJsonAsync<FlightStatisticV2>("api/flights/stats");
      StateHasChanged();
    }
    catch (Exception ex)
    {
      Console.WriteLine(ex.Message);
    }
  }

  /// <summary>
  /// The PUT sends no body. What the card shows next comes from the refetched statistics and their
  /// IsNextSignedInDateConfirmed flag, not from the PUT response. No StateHasChanged is needed
  /// here, because the calling EventCallback triggers the render.
  /// </summary>
  private async Task ConfirmWorkday()
  {
    await Http.PutAsync("api/slotregistrations/confirm", null);
    statistics = await Http.GetFromJsonAsync<FlightStatisticV2>("api/flights/stats");
  }

  private Modal workdayConfirmationModal = null;
}
