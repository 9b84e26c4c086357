/*
 * Renders a list of the user's open tasks, building its markup directly through RenderTreeBuilder
 * instead of Razor markup. OnInitializedAsync reads the user from the cascading authentication
 * state and then calls LoadData; this order matters because LoadData checks roles on User.
 * LoadData fetches open tasks from the API. For Admin or Desk users it also fetches pending slot
 * registration requests and merges them in as confirm entries. BuildRenderTree shows a spinner, an
 * empty notice or the sorted list, depending on whether _openTasks is null, empty or filled. Later
 * reloads arrive through OnNotifyDataChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Threading.Tasks;
using MelbeVio.Client.Services;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Logging;

namespace MelbeVio.Client.Components
{
    public class OpenTasks : DataComponent
    {
        /// <summary>
        /// Added to every element, and written inline into the raw markup strings, so that rules
        /// scoped to this component match its elements.
        /// </summary>
        private const string CssScope = "b-etgf1ynl9k";

        /// <summary>
        /// Null means no load has finished yet and the spinner shows; an empty list means the load
        /// finished with nothing to show. It is only assigned at the end of LoadData.
        /// </summary>
        private List<TaskListItem> _openTasks;

        /// <summary>
        /// Awaited once in OnInitializedAsync to obtain User; it is not read again after that.
        /// </summary>
        [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
        /// <summary>
        /// LoadData calls IsInRole on this, so it must be set before the first load.
        /// </summary>
        public ClaimsPrincipal User { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "section full mt-2");
            builder.AddAttribute(2, CssScope);
            builder.AddMarkupContent(3, "<div class=\"section-title\" " + CssScope + ">Open tasks</div>");

            // Three states: there are rows, the list is loaded but empty, or it is still null and
            // a spinner is shown.
            if (_openTasks != null && _openTasks.Any())
            {
                builder.OpenElement(4, "ul");
                builder.AddAttribute(5, "class", "listview link-listview");
                builder.AddAttribute(6, CssScope);

                // OrderBy is a stable sort, so entries with equal dates keep their list order.
                // Confirm entries are added before the API's tasks, so on the same date they come
                // first.
                foreach (var openTask in _openTasks.OrderBy(x => x.Date))
                {
                    // Confirm entries link to the request page by Id, which holds the pilot id. A
                    // pilot with requests on two dates therefore gets two rows with the same link.
                    // All other types link to their day, formatted year-month-day.
                    if (openTask.Type == TaskType.Confirm)
                    {
                        builder.OpenElement(7, "li");
                        builder.AddAttribute(8, CssScope);
                        builder.OpenComponent<NavLink>(9);
                        builder.AddAttribute(10, "href", "/slotregistrationrequests/" + openTask.Id);
                        builder.AddAttribute(11, "class", "item");
                        // The lambda captures openTask. A foreach variable is fresh on each
                        // iteration, so each row's content renders its own item. Sequence numbers
                        // are constant per call site, as Blazor's diffing requires.
                        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => BuildConfirmTask(content, openTask)));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(13, "li");
                        builder.AddAttribute(14, CssScope);
                        builder.OpenComponent<NavLink>(15);
                        builder.AddAttribute(16, "href", "/day/" + openTask.Date.ToString("yyyy-MM-dd"));
                        builder.AddAttribute(17, "class", "item");
                        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => BuildDayTask(content, openTask)));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
            }
            else if (_openTasks != null)
            {
                builder.AddMarkupContent(19, "<ul class=\"listview simple-listview\" " + CssScope + "><li " + CssScope + ">\n        No open tasks\n      </li></ul>");
            }
            else
            {
                // Shown only while _openTasks is still null, which means before the first load has
                // completed.
                builder.OpenElement(20, "ul");
                builder.AddAttribute(21, "class", "listview simple-listview");
                builder.AddAttribute(22, CssScope);
                builder.OpenElement(23, "li");
                builder.AddAttribute(24, "style", "justify-content: center;");
                builder.AddAttribute(25, CssScope);
                builder.OpenComponent<MelbeVio.Client.Shared.Spinner>(26);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Lays out the pilot's name over the request date. Below them is one line per request,
        /// each with an arrow icon and the slot time.
        /// </summary>
        private static void BuildConfirmTask(RenderTreeBuilder builder, TaskListItem openTask)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-items-center justify-content-between");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex flex-column");
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "task-header");
            builder.AddAttribute(8, CssScope);
            builder.AddContent(9, openTask.Description);
            builder.CloseElement();

            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "task-details mt-1");
            builder.AddAttribute(12, CssScope);
            builder.AddContent(13, openTask.Date.ToShortDateWithDayString());
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "d-flex flex-column");
            builder.AddAttribute(16, CssScope);
            // Requests is filled only for Confirm entries built in LoadData, and this builder is
            // only reached for Confirm entries.
            foreach (var request in openTask.Requests)
            {
                var isAdd = request.RequestType == SlotRegistrationRequestType.Add;

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "d-flex justify-content-start align-items-center");
                builder.AddAttribute(19, "style", "line-height: 1rem !important;");
                builder.AddAttribute(20, CssScope);

                builder.OpenElement(21, "ion-icon");
                // An Add request that is OnRequest is purple and any other Add is green. Every
                // non-Add request type is red and gets the log-out icon.
                builder.AddAttribute(22, "class", "me-1 " + (isAdd ? (request.OnRequest ? "text-purple" : "text-success") : "text-danger"));
                builder.AddAttribute(23, "name", isAdd ? "log-in-outline" : "log-out-outline");
                builder.AddAttribute(24, CssScope);
                builder.CloseElement();

                builder.OpenElement(25, "span");
                builder.AddAttribute(26, CssScope);
                // The colon is escaped so it is written literally between the hours and the
                // minutes.
                builder.AddContent(27, request.Slot.Time.ToString("hh\\:mm"));
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses the same layout as a confirm entry, but with the date as the header, the
        /// description below it, and no request lines.
        /// </summary>
        private static void BuildDayTask(RenderTreeBuilder builder, TaskListItem openTask)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-items-center justify-content-between");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex flex-column");
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "task-header");
            builder.AddAttribute(8, CssScope);
            builder.AddContent(9, openTask.Date.ToShortDateWithDayString());
            builder.CloseElement();

            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "task-details mt-1");
            builder.AddAttribute(12, CssScope);
            builder.AddContent(13, openTask.Description);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// If the authentication task or the first load throws, nothing here catches it and
        /// _openTasks stays null, so the spinner remains.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            User = (await AuthenticationStateTask).User;
            await LoadData();
        }

        /// <summary>
        /// This is async void because it is an event handler. Exceptions thrown from LoadData here
        /// are not observed by any caller, so they are caught and the list stays as it was.
        /// StateHasChanged is needed because the reload is not triggered by a Blazor UI event.
        /// </summary>
        public override async void OnNotifyDataChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                await LoadData();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private async Task LoadData()
        {
            // Rows are collected in a list of this load's own and shown once its requests have
            // finished, so the spinner shows until the first load is done, a reload keeps the
            // previous rows meanwhile, and overlapping loads never add to the same list.
            var openTaskItems = new List<TaskListItem>();
            var openTasks = await Http.GetFromJsonAsync<List<OpenTask>>("api/tasks/open");
            // Only these two roles see pending slot requests; for other users the list holds only
            // the API's open tasks.
            if (User.IsInRole("Admin") || User.IsInRole("Desk"))
            {
                var openRequests = await Http.GetFromJsonAsync<List<SlotRegistration>>("api/slots/requests");
                // Requests are grouped by pilot, then by slot date. For example, three requests
                // from one pilot, two on one date and one on another, become two Confirm entries
                // holding 2 and 1 requests.
                var groupedByPilot = openRequests.GroupBy(x => x.PilotId);

                foreach (var group in groupedByPilot)
                {
                    var groupedByDate = group.GroupBy(x => x.Slot.Date);
                    foreach (var byDate in groupedByDate)
                    {
                        // The description is the full name taken from the first request of the
                        // pilot group, so every entry for that pilot shows the same name.
                        openTaskItems.Add(new TaskListItem
                        {
                            Type = TaskType.Confirm,
                            Id = group.Key,
                            Description = group.First().Fullname,
                            Date = byDate.Key,
                            Requests = byDate.ToList()
                        });
                    }
                }
            }

            // Tasks from the API carry only type, description and date; Id and Requests stay null.
            foreach (var task in openTasks)
            {
                openTaskItems.Add(new TaskListItem
                {
                    Type = task.Type,
                    Description = task.Description,
                    Date = task.Date
                });
            }
            // The list is swapped in as a whole only after both requests have succeeded. If either
            // call throws, the previous rows stay.
            _openTasks = openTaskItems;
        }


        /// <summary>
        /// Both GET calls in LoadData use this. GetFromJsonAsync throws on a non-success status,
        /// which OnNotifyDataChanged catches but OnInitializedAsync does not.
        /// </summary>
        [Inject] private HttpClient Http { get; set; }
        [Inject] private ToastService ToastService { get; set; }
        [Inject] private VibrationService VibrationService { get; set; }
        [Inject] private ILocalStorageService LocalStorage { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private AppState AppState { get; set; }
        [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; }

        /// <summary>
        /// One row of the rendered list. It is either a Confirm entry built from grouped slot
        /// requests or a task copied from the open-tasks API.
        /// </summary>
        internal class TaskListItem
        {
            /// <summary>
            /// Holds the pilot id for Confirm entries and is used in their link; it is null for all
            /// other entries.
            /// </summary>
            public string Id { get; set; }

            public string Description { get; set; }
            public DateTime Date { get; set; }
            /// <summary>
            /// The requests of one pilot on one date, each with a Slot supplying the time shown. It
            /// is null for entries that come from the API.
            /// </summary>
            public List<SlotRegistration> Requests { get; set; }
            public TaskType Type { get; set; }
        }
    }
}
