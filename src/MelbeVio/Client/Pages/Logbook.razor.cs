/*
 * Shows one month of the user's flights grouped by day, with a month picker. Users who meet the
 * CanExportLog policy also get a header action that downloads that month's invoice PDF.
 * Initialization reads the user, sets up the header action, then loads the current month, and each
 * picker change reloads through the same LoadSlots path. DateValue is the shared selection:
 * LoadSlots compares against it to discard late answers, and the header action reads it when
 * clicked. _items has three states: null shows a spinner, empty shows a no-flights message, and
 * otherwise a list of days with one badge per slot.
 */
using System.Net.Http.Json;
using MelbeVio.Client.Services;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using MelbeVio.Client.Components;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Authorization;
using System.Linq.Expressions;

namespace MelbeVio.Client.Pages
{
    /// <summary>
    /// Reachable only when the CanViewLogbook policy succeeds for the current user.
    /// </summary>
    [Route("/logbook")]
    [Layout(typeof(Shared.MainLayout))]
    [Authorize(Policy = "CanViewLogbook")]
    public class Logbook : ComponentBase
    {
        #region Properties
        /// <summary>
        /// Starts at the current moment so that OnInitializedAsync can read .Value. Only its month
        /// and year are used for loading and for export.
        /// </summary>
        public DateTime? DateValue { get; set; } = DateTime.Now;

        [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
        /// <summary>
        /// Set in OnInitializedAsync before UpdateHeaderActions runs, because that method
        /// authorizes against it.
        /// </summary>
        public ClaimsPrincipal User { get; set; }
        [Inject] IAuthorizationService AuthorizationService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }
        [Inject] HttpClient Http { get; set; }
        [Inject] ToastService ToastService { get; set; }
        [Inject] VibrationService VibrationService { get; set; }
        [Inject] ILocalStorageService LocalStorage { get; set; }
        [Inject] NavigationManager Navigation { get; set; }
        [Inject] AppState AppState { get; set; }
        [Inject] IWebAssemblyHostEnvironment HostEnvironment { get; set; }
        /// <summary>
        /// Slots grouped and keyed by their Date. Null means a load is in progress (spinner), and
        /// an empty dictionary means the month had no flights.
        /// </summary>
        private Dictionary<DateTime, IGrouping<DateTime, Slot>>? _items;
        #endregion
        #region Methods
        /// <summary>
        /// Sequence numbers inside the loops repeat for every day and slot. This is expected: they
        /// identify a source position, and repeated items are matched by their order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"header-large-title mb-2\" b-2yeycyiotx><h1 class=\"title\" b-2yeycyiotx>Logbook</h1></div>\n\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "section mt-2");
            builder.AddAttribute(3, "b-2yeycyiotx");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "form-group boxed");
            builder.AddAttribute(6, "b-2yeycyiotx");
            builder.OpenComponent<InputDate<DateTime?>>(7);
            // The Month type gives a month picker. The callback receives a DateTime? for the
            // chosen month, or null when the picker is cleared.
            builder.AddComponentParameter(8, "Type", InputDateType.Month);
            builder.AddComponentParameter(9, "class", "form-control");
            builder.AddComponentParameter(10, "Value", DateValue);
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, e => ValueChangeHandler(e)));
            // InputDate needs ValueExpression alongside Value and ValueChanged to identify the
            // bound field; without it the component throws when its parameters are set.
            builder.AddComponentParameter(12, "ValueExpression", (Expression<Func<DateTime?>>)(() => DateValue));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // The null-conditional call compared with true turns null into false, so both null and
            // an empty dictionary fall through to the two branches below.
            if (_items?.Any() == true)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "section full mt-2");
                builder.AddAttribute(15, "b-2yeycyiotx");
                builder.OpenElement(16, "ul");
                builder.AddAttribute(17, "class", "listview simple-listview");
                builder.AddAttribute(18, "b-2yeycyiotx");
                foreach (var day in _items)
                {
                    builder.OpenElement(19, "li");
                    builder.AddAttribute(20, "b-2yeycyiotx");
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "item d-flex justify-content-start align-items-center w-100");
                    builder.AddAttribute(23, "b-2yeycyiotx");
                    builder.AddMarkupContent(24, "<div class=\"me-2 d-flex align-items-center\" b-2yeycyiotx><span class=\"small badge badge-indicator badge-secondary\" b-2yeycyiotx></span></div>\n            ");
                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "d-flex flex-column");
                    builder.AddAttribute(27, "b-2yeycyiotx");
                    builder.OpenElement(28, "span");
                    builder.AddAttribute(29, "class", "slot-date");
                    builder.AddAttribute(30, "b-2yeycyiotx");
                    builder.AddContent(31, day.Key.ToShortDateWithDayString());
                    builder.CloseElement();
                    builder.AddMarkupContent(32, "\n              ");
                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "b-2yeycyiotx");
                    foreach (var slot in day.Value)
                    {
                        // A missing registration makes the status null, which lands in default.
                        // Confirmed, DoubleAirTime and PaidNoShow get a green badge, with a text
                        // label for the last two. Every other status gets a red badge.
                        switch (slot.SlotRegistration?.Status)
                        {
                            case SlotStatus.Confirmed:
                                builder.OpenElement(35, "span");
                                builder.AddAttribute(36, "class", "small badge badge-slot-time badge-success me-1");
                                builder.AddAttribute(37, "b-2yeycyiotx");
                                // The escaped colon prints literally, so a slot at 9:05 reads
                                // 09:05.
                                builder.AddContent(38, slot.Time.ToString("hh\\:mm"));
                                builder.CloseElement();
                                break;
                            case SlotStatus.DoubleAirTime:
                                builder.OpenElement(39, "span");
                                builder.AddAttribute(40, "class", "small badge badge-slot-time badge-success me-1");
                                builder.AddAttribute(41, "b-2yeycyiotx");
                                builder.AddContent(42, slot.Time.ToString("hh\\:mm"));
                                builder.AddMarkupContent(43, " Double air\n                        time");
                                builder.CloseElement();
                                break;
                            case SlotStatus.PaidNoShow:
                                builder.OpenElement(44, "span");
                                builder.AddAttribute(45, "class", "small badge badge-slot-time badge-success me-1");
                                builder.AddAttribute(46, "b-2yeycyiotx");
                                builder.AddContent(47, slot.Time.ToString("hh\\:mm"));
                                builder.AddMarkupContent(48, " Paid No\n                        Show");
                                builder.CloseElement();
                                break;
                            default:
                                builder.OpenElement(49, "span");
                                builder.AddAttribute(50, "class", "small badge badge-slot-time badge-danger me-1");
                                builder.AddAttribute(51, "b-2yeycyiotx");
                                builder.AddContent(52, slot.Time.ToString("hh\\:mm"));
                                builder.CloseElement();
                                break;
                        }
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_items != null)
            {
                // Reached only after a load has completed with no slots, because _items is then
                // non-null but empty.
                builder.AddMarkupContent(53, "<ul class=\"listview simple-listview mt-2\" b-2yeycyiotx><li b-2yeycyiotx>\n      No flights during this month.\n    </li></ul>");
            }
            else
            {
                // Covers the time between LoadSlots clearing _items and the response arriving,
                // including the very first render.
                builder.OpenElement(54, "ul");
                builder.AddAttribute(55, "class", "listview simple-listview mt-2");
                builder.AddAttribute(56, "b-2yeycyiotx");
                builder.OpenElement(57, "li");
                builder.AddAttribute(58, "style", "justify-content: center;");
                builder.AddAttribute(59, "b-2yeycyiotx");
                builder.OpenComponent<Shared.Spinner>(60);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // The user must be known before UpdateHeaderActions checks the export policy against
            // it.
            User = (await AuthenticationStateTask).User;
            await UpdateHeaderActions();
            await LoadSlots(DateValue.Value.Month, DateValue.Value.Year);
        }
    
        async public Task ValueChangeHandler(DateTime? args)
        {
            // A cleared picker falls back to the current month instead of leaving DateValue null,
            // since LoadSlots and the export action read DateValue.Value.
            if (args == null)
            {
                DateValue = DateTime.Now;
            }
            else
            {
                DateValue = args;
            }
            await LoadSlots(DateValue.Value.Month, DateValue.Value.Year);
        }
        async Task DownloadInvoice(int month, int year)
        {
            var stream = await Http.GetStreamAsync(
                $"api/documents/invoice/{month}/{year}");

            // The same month and year form both the request path and the file name, with the month
            // unpadded: month 3 gives Invoice_3_ followed by the year and .pdf.
            var fileName = $"Invoice_{month}_{year}.pdf";
            // DotNetStreamReference lets the JS function downloadFileFromStream read the .NET
            // stream. The using declaration disposes the reference when the method returns, after
            // the interop call.
            using var streamRef = new DotNetStreamReference(stream);

            await JSRuntime.InvokeVoidAsync("downloadFileFromStream", fileName, streamRef);
        }
        async Task LoadSlots(int month, int year)
        {
            // Clearing first makes the next render show the spinner while the request runs.
            // StateHasChanged is called explicitly so that the spinner appears before the await.
            _items = null;
            StateHasChanged();

            // If this request throws, _items stays null and the spinner stays on screen, and the
            // exception propagates to the caller.
            var items = await Http.GetFromJsonAsync<List<Slot>>($"api/flights/{month}/{year}");
            // An answer for a month that is no longer selected is dropped.
            if (DateValue?.Month != month || DateValue?.Year != year)
                return;
            // Example: picking March and then April quickly starts two loads. When the March
            // answer returns, DateValue.Month is 4, so that answer is discarded. Grouping keeps
            // days in the order they first appear in the response, and no sorting follows.
            _items = items.GroupBy(x => x.Date).ToDictionary(x => x.Key, x => x);
            StateHasChanged();
        }
        async Task UpdateHeaderActions()
        {
            // Cleared first so that header items added earlier do not pile up in the shared
            // AppState.
            AppState.ClearRightNavigationItem();

            var authorizationResult = await AuthorizationService.AuthorizeAsync(User, "CanExportLog");
            if (authorizationResult.Succeeded)
            {
                AppState.AddRightNavigationItem(new RightNavigationActionItem()
                {
                    Icon = "document-outline",
                    OnClickFunction = async () =>
                    {
                        // DateValue is read when the action is clicked, so the export follows the
                        // month currently picked rather than the month shown at page load.
                        await DownloadInvoice(DateValue.Value.Month, DateValue.Value.Year);

                    }
                });
            }

        }
        #endregion
    }
}
