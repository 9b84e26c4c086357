/*
 * Lists the pilots registered for tomorrow, each with a check badge or a question-mark badge
 * depending on whether the registration is confirmed. The list is fetched when the component
 * initialises, and fetched again whenever the base class's data-changed notification reaches
 * OnNotifyDataChanged. Rendering has three states driven by _pilots: null shows a spinner, an
 * empty list shows a fixed message, and a non-empty list shows one row per pilot.
 */
using MelbeVio.Client.Services;
using MelbeVio.Client.Shared;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using System.Net.Http;
using System.Net.Http.Json;

namespace MelbeVio.Client.Components;

public class TomorrowsPilots : DataComponent
{
    /// <summary>
    /// Null until the first fetch completes; the render relies on this to tell loading apart from
    /// an empty answer.
    /// </summary>
    private List<PilotStatus>? _pilots;
    [Inject] private HttpClient Http { get; set; }
    [Inject] private ToastService ToastService { get; set; }
    [Inject] private VibrationService VibrationService { get; set; }
    [Inject] private ILocalStorageService LocalStorage { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private AppState AppState { get; set; }
    [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "section full mt-2");
        builder.AddMarkupContent(2, "<div class=\"section-title\">Tomorrow's Pilots</div>");
        // The null-conditional gives null when _pilots is null, and ?? false turns that into
        // false, so the loading case falls through to the spinner branch.
        if (_pilots?.Any() ?? false)
        {
            builder.OpenElement(3, "ul");
            builder.AddAttribute(4, "class", "listview simple-listview");
            // Rows reuse the same sequence numbers on each iteration and carry no key, so a
            // refetched list is matched to the existing rows by position.
            foreach (var pilot in _pilots)
            {
                builder.OpenElement(5, "li");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "item d-flex align-items-center justify-content-start w-100");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "me-2 d-flex align-items-center");
                // Confirmed selects the green check badge; otherwise a warning badge with a
                // question mark marks the registration as unconfirmed.
                if (pilot.Confirmed)
                {
                    builder.AddMarkupContent(10, "<span class=\"small badge badge-indicator badge-success\"><ion-icon name=\"checkmark-outline\"></ion-icon></span>");
                }
                else
                {
                    builder.AddMarkupContent(11, "<span class=\"small badge badge-indicator badge-warning\"><ion-icon name=\"help-outline\"></ion-icon></span>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(12, "\n            ");
                builder.OpenElement(13, "span");
                builder.AddContent(14, pilot.FullName);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (_pilots != null && !_pilots.Any())
        {
            builder.AddMarkupContent(15, "<ul class=\"listview simple-listview\"><li>\n        No pilots signed in for tomorrow\n      </li></ul>");
        }
        else
        {
            builder.OpenElement(16, "ul");
            builder.AddAttribute(17, "class", "listview simple-listview");
            builder.OpenElement(18, "li");
            builder.AddAttribute(19, "style", "justify-content: center;");
            builder.OpenComponent<Spinner>(20);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Override of a void event handler, so it must be async void; exceptions from the fetch cannot
    /// be awaited by the caller and are caught here, leaving the list as it was.
    /// </summary>
    public override async void OnNotifyDataChanged(object sender, EventArgs eventArgs)
    {
        try
        {
            // The answer replaces the list. StateHasChanged is needed because this handler runs
            // outside the component's own lifecycle methods, so no render follows it on its own.
            _pilots = await Http.GetFromJsonAsync<List<PilotStatus>>("api/slotregistrations/tomorrow");
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // No explicit StateHasChanged here: the renderer rerenders once OnInitializedAsync
        // completes, which moves the view from the spinner to the list.
        _pilots = await Http.GetFromJsonAsync<List<PilotStatus>>("api/slotregistrations/tomorrow");
    }
}
