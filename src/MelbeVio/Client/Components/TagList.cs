/*
 * Shows the tags stored for one date as badges, and for users in the Desk or Admin role adds
 * dismiss icons and an add badge. Each time parameters are set it fetches the tag list from the
 * slots tag endpoint for that date. Clicking a tag badge sends a delete, and clicking the add
 * badge opens a modal whose button posts the typed name. After each change the list is fetched
 * again rather than edited locally, so the badges reflect the server's answer. The signed-in user
 * is read once, on initialisation, from the cascaded authentication state.
 */
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Services;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;

namespace MelbeVio.Client.Components;

public class TagList : ComponentBase
{
    /// <summary>
    /// Cascaded from an ancestor component; it is awaited once in OnInitializedAsync to fill User.
    /// </summary>
    [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
    public System.Security.Claims.ClaimsPrincipal User { get; set; }

    [Parameter] public DateTime? Date { get; set; }

    /// <summary>
    /// Filled by the component reference capture after the modal first renders; the add badge and
    /// both modal buttons use it.
    /// </summary>
    private Modal? AddTagModal { get; set; }

    /// <summary>
    /// Null means either no date or a fetch in flight, and the badge row is empty in both cases;
    /// the role checks against User run only once this is non-null.
    /// </summary>
    private List<Tag>? Tags { get; set; } = null;
    /// <summary>
    /// Two-way bound to the modal's text input and cleared after the post and refresh.
    /// </summary>
    private string Tag { get; set; }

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
        builder.AddAttribute(1, "class", "d-flex flex-wrap");
        if (Tags != null)
        {
            // Several Tag records can share a name; Distinct yields one badge per name, in
            // first-seen order.
            var names = Tags.Select(x => x.Name).Distinct();
            if (names.Any())
            {
                foreach (var tag in names)
                {
                    // The same sequence numbers repeat for each badge and no key is set, so the
                    // renderer matches badges by position; removing one patches the text of the
                    // badges after it in place.
                    builder.OpenElement(2, "span");
                    builder.AddAttribute(3, "class", "badge badge-large badge-tag me-1 mb-1");
                    builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async (MouseEventArgs e) => await RemoveTag(tag)));
                    builder.AddContent(5, tag);
                    // User is set by this point: Tags becomes non-null only in Load, which runs
                    // from OnParametersSetAsync after OnInitializedAsync has assigned User.
                    if (User.IsInRole("Desk") || User.IsInRole("Admin"))
                    {
                        builder.AddMarkupContent(6, "<ion-icon class=\"badge-dismiss\" name=\"close-outline\"></ion-icon>");
                    }
                    builder.CloseElement();
                }
            }
            if (User.IsInRole("Desk") || User.IsInRole("Admin"))
            {
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "badge badge-large badge-tag me-1 mb-1");
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async (MouseEventArgs e) => await AddTagModal.Show()));
                builder.AddMarkupContent(10, "<ion-icon class=\"badge-dismiss ms-0\" name=\"add-outline\"></ion-icon>");
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n\n");
        // The modal is rendered regardless of Tags, so its reference is captured on the first
        // render, before the add badge can appear.
        builder.OpenComponent<Modal>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(modal =>
        {
            modal.OpenComponent<ModalIcon>(14);
            modal.AddComponentParameter(15, "Class", "mt-0");
            modal.AddAttribute(16, "ChildContent", (RenderFragment)(icon =>
            {
                icon.AddMarkupContent(17, "<span class=\"badge badge-indicator\" style=\"height:50px; width:50px; font-size:40px;\">\n      \U0001F3F7\uFE0F\n    </span>");
            }));
            modal.CloseComponent();
            modal.AddMarkupContent(18, "\n  ");
            modal.OpenComponent<ModalHeader>(19);
            modal.AddAttribute(20, "ChildContent", (RenderFragment)(header =>
            {
                header.AddContent(21, "Add tag");
            }));
            modal.CloseComponent();
            modal.AddMarkupContent(22, "\n  ");
            modal.OpenComponent<ModalBody>(23);
            modal.AddComponentParameter(24, "Class", "mb-0");
            modal.AddAttribute(25, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenElement(26, "div");
                body.AddAttribute(27, "class", "form-group boxed");
                body.OpenElement(28, "div");
                body.AddAttribute(29, "class", "input-wrapper");
                body.AddMarkupContent(30, "<label class=\"label\" for=\"tag\">Tag name</label>\n        ");
                body.OpenComponent<InputText>(31);
                body.AddComponentParameter(32, "class", "form-control");
                body.AddComponentParameter(33, "id", "tag");
                // Value, ValueChanged and ValueExpression together bind the input two ways to Tag;
                // ValueExpression lets the input identify the bound field for validation.
                body.AddComponentParameter(34, "Value", Tag);
                body.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Tag = value));
                body.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => Tag));
                body.CloseComponent();
                body.CloseElement();
                body.CloseElement();
            }));
            modal.CloseComponent();
            modal.AddMarkupContent(37, "\n  ");
            modal.OpenComponent<ModalFooter>(38);
            modal.AddAttribute(39, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenElement(40, "div");
                footer.AddAttribute(41, "class", "btn-inline");
                footer.OpenElement(42, "button");
                footer.AddAttribute(43, "class", "btn btn-text-secondary");
                footer.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await AddTagModal.Hide()));
                footer.AddMarkupContent(45, "\n        Close\n      ");
                footer.CloseElement();
                footer.AddMarkupContent(46, "\n      ");
                footer.OpenElement(47, "button");
                footer.AddAttribute(48, "class", "btn");
                // The modal is hidden first, so it closes without waiting for the network calls in
                // AddTag.
                footer.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    await AddTagModal.Hide();
                    await AddTag();
                }));
                footer.AddMarkupContent(50, "\n        Add Tag\n      ");
                footer.CloseElement();
                footer.CloseElement();
            }));
            modal.CloseComponent();
        }));
        // Runs after the modal renders and assigns the instance that the Show and Hide handlers
        // above call.
        builder.AddComponentReferenceCapture(51, value => AddTagModal = (Modal)value);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The cascaded task is awaited only here, so later changes to the authentication state do
        // not update User.
        User = (await AuthenticationStateTask).User;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Reloads on every parameter set, including when the parent rerenders with an unchanged
        // Date.
        await Load();
    }

    private async Task Load()
    {
        // Without a date there is nothing to fetch; Tags is cleared, so the tag row and add badge
        // do not render.
        if (!Date.HasValue)
        {
            Tags = null;
            return;
        }
        // Tags is cleared and a render is forced first, so badges for the previous date are not
        // shown while the request for the new one runs.
        Tags = null;
        StateHasChanged();
        // The date goes into the query string as year-month-day with dashes, and the server's
        // answer replaces the list wholesale.
        Tags = await Http.GetFromJsonAsync<List<Tag>>($"api/slots/tags?date={Date.Value.ToString("yyyy-MM-dd")}");
        StateHasChanged();
    }


    private async Task AddTag()
    {
        // Date.Value is read without a check; this method is reached only from the add badge,
        // which renders only while Tags is non-null, and Load sets Tags only when a date is
        // present.
        await Http.PostAsJsonAsync($"api/slots/tags?date={Date.Value.ToString("yyyy-MM-dd")}", Tag);
        Tags = await Http.GetFromJsonAsync<List<Tag>>($"api/slots/tags?date={Date.Value.ToString("yyyy-MM-dd")}");
        // Clearing Tag after the refresh makes the modal's input start empty the next time it
        // opens.
        Tag = null;
        StateHasChanged();
    }

    private async Task RemoveTag(string tag)
    {
        // The tag name is escaped for the query string, so a name such as "a b" is sent as
        // "a%20b"; a null name is sent as an empty value.
        await Http.DeleteAsync($"api/slots/tags?date={Date.Value.ToString("yyyy-MM-dd")}&tagName={Uri.EscapeDataString(tag ?? string.Empty)}");
        Tags = await Http.GetFromJsonAsync<List<Tag>>($"api/slots/tags?date={Date.Value.ToString("yyyy-MM-dd")}");
        StateHasChanged();
    }
}
