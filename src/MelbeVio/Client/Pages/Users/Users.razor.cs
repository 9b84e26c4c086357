/*
 * Lists all users under the uppercase first letter of their first name, with a search box that
 * filters the already loaded list in the browser. OnInitializedAsync fetches api/users/list once
 * into rawUsers and builds items from it. Typing sets SearchInput, whose setter starts SearchAsync
 * through InvokeAsync. SearchAsync waits 800 ms, cancelling any earlier wait, then regroups either
 * the users whose FullName contains the text or all users. A user who meets the CanCreateUser
 * policy also sees a floating button that links to /users/create.
 */
using System.Net.Http.Json;
using MelbeVio.Client.Components;
using MelbeVio.Client.Services;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace MelbeVio.Client.Pages.Users
{
  [Authorize(Policy = "CanManageUsers")]
  [Route("/users")]
  [Layout(typeof(Shared.MainLayout))]
  public class Users : ComponentBase
  {
    [Inject] private HttpClient Http { get; set; } = null!;
    [Inject] private ToastService ToastService { get; set; } = default!;
    [Inject] private VibrationService VibrationService { get; set; } = null!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private AppState AppState { get; set; } = null!;
    [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; } = null!;
    /// <summary>
    /// Maps each initial letter to its users; it stays null until the first load, which shows the
    /// spinner, and this code does not sort the groups.
    /// </summary>
    private Dictionary<string, IGrouping<string, User>>? items;
    /// <summary>
    /// The full list from the first fetch; searches filter this list and never fetch again.
    /// </summary>
    private List<User>? rawUsers;

    private bool _queued;
    private bool _loading;

    /// <summary>
    /// Replaced on each search so that only the newest search's delay can run to the end.
    /// </summary>
    private CancellationTokenSource tokenSource = new();

    private string? _searchInput;
    private string? SearchInput
    {
      get { return _searchInput; }

      set
      {
        // Only a changed value starts a search; setting the same text again does nothing.
        if (value != _searchInput)
        {
          _searchInput = value;

          // The search is not awaited, so the setter returns at once and the filtered list appears
          // later, when SearchAsync calls StateHasChanged.
          InvokeAsync(async () => { await SearchAsync(_searchInput); });
        }
      }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      if (items != null)
      {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "section mt-1");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "class", "form-control");
        builder.AddAttribute(4, "placeholder", "Search user...");
        builder.AddAttribute(5, "value", BindConverter.FormatValue(SearchInput));
        // The oninput binder writes SearchInput on every keystroke, and SetUpdatesAttributeName
        // tells the renderer that the browser updates the value attribute itself.
        builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder(this, value => SearchInput = value, SearchInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        if (items.Any())
        {
          foreach (var group in items)
          {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "listview-title");
            builder.AddContent(9, group.Key);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n      ");
            builder.OpenElement(11, "ul");
            builder.AddAttribute(12, "class", "listview image-listview media mb-2");

            foreach (var user in group.Value.ToList())
            {
              builder.OpenElement(13, "li");
              builder.OpenComponent<NavLink>(14);
              builder.AddComponentParameter(15, "href", "/users/" + user.Id);
              builder.AddComponentParameter(16, "class", "item");
              builder.AddAttribute(17, "ChildContent", (RenderFragment)(linkBuilder =>
              {
                linkBuilder.OpenElement(18, "div");
                linkBuilder.AddAttribute(19, "class", "imageWrapper");
                linkBuilder.OpenComponent<Avatar>(20);
                linkBuilder.AddComponentParameter(21, "Url", user.Avatar);
                linkBuilder.AddComponentParameter(22, "Size", 64);
                linkBuilder.CloseComponent();
                linkBuilder.CloseElement();
                linkBuilder.AddMarkupContent(23, "\n              ");
                linkBuilder.OpenElement(24, "div");
                linkBuilder.AddAttribute(25, "class", "in");
                linkBuilder.OpenElement(26, "div");
                linkBuilder.AddContent(27, user.FullName);
                linkBuilder.CloseElement();
                linkBuilder.CloseElement();
              }));
              builder.CloseComponent();
              builder.CloseElement();
            }

            builder.CloseElement();
          }
        }
        else
        {
          builder.AddMarkupContent(28, "<ul class=\"listview simple-listview mt-1\"><li>\n        No users were found 😢\n      </li></ul>");
        }

        // The child content, a floating add button, renders only for users who meet the
        // CanCreateUser policy.
        builder.OpenComponent<AuthorizeView>(29);
        builder.AddComponentParameter(30, "Policy", "CanCreateUser");
        builder.AddAttribute(31, "ChildContent", (RenderFragment<AuthenticationState>)(auth => authBuilder =>
        {
          authBuilder.OpenElement(32, "div");
          authBuilder.AddAttribute(33, "class", "fab-button bottom-right");
          authBuilder.OpenComponent<NavLink>(34);
          authBuilder.AddComponentParameter(35, "class", "fab");
          authBuilder.AddComponentParameter(36, "href", "/users/create");
          authBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(linkBuilder =>
          {
            linkBuilder.AddMarkupContent(38, "<ion-icon name=\"add-outline\" role=\"img\" class=\"md hydrated\" aria-label=\"add outline\"></ion-icon>");
          }));
          authBuilder.CloseComponent();
          authBuilder.CloseElement();
        }));
        builder.CloseComponent();
      }
      else
      {
        builder.OpenComponent<Shared.SpinnerWithOverlay>(39);
        builder.CloseComponent();
      }
    }

    protected override async Task OnInitializedAsync()
    {
      rawUsers = await Http.GetFromJsonAsync<List<User>>("api/users/list");
      // The key is the first character of FirstName in upper case, so "anna" and "Alex" both fall
      // under "A"; an empty FirstName makes Substring throw.
      items = rawUsers!.GroupBy(x => x.FirstName.Substring(0, 1).ToUpper())
                       .ToDictionary(g => g.Key, g => g);
    }

    private async Task SearchAsync(string text)
    {
      // Cancelling the previous source ends the delay of the search started by the previous
      // keystroke.
      tokenSource.Cancel();
      tokenSource.Dispose();
      tokenSource = new();

      var cancellationToken = tokenSource.Token;

      // A cancelled delay throws, which ends that call before it regroups; typing "a", "n", "n"
      // within 800 ms leaves only the "ann" search to filter.
      await Task.Delay(800, cancellationToken);

      if (!string.IsNullOrWhiteSpace(text))
      {
        // While a filter pass is marked as running, this call only sets _queued so the running
        // loop makes another pass.
        if (_loading)
        {
          //Will start next iteration after this one
          _queued = true;
          return;
        }

        // looping so we can handle cancellations that kicked in while loading
        do
        {
          _loading = true;
          _queued = false;

          // Both sides are lower-cased, so the match ignores case: "ANN" matches "Joanna Smith".
          IEnumerable<User> itemsToBeGrouped = rawUsers!.Where(x => x.FullName.ToLower().Contains(text.ToLower()));
          items = itemsToBeGrouped!
                  .GroupBy(x => x.FirstName.Substring(0, 1).ToUpper())
                  .ToDictionary(g => g.Key, g => g);

          _loading = false;
        } while (_queued); // see if another iteration was scheduled while we were loading
      }
      else
      {
        // Blank or whitespace-only text restores the full grouping from rawUsers.
        items = rawUsers!
                .GroupBy(x => x.FirstName.Substring(0, 1).ToUpper())
                .ToDictionary(g => g.Key, g => g);
      }

      // SearchAsync finishes after the input event's own render, so an explicit StateHasChanged is
      // needed to show the new groups.
      StateHasChanged();
    }
  }
}
