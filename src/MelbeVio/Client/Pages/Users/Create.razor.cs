/*
 * Renders a user-creation form and posts what was entered as JSON to the users API. The page
 * builds an EditForm over one CreateUserRequest by hand with a RenderTreeBuilder. Each input's
 * change callback writes straight into that request and re-renders the page, so the Pilot-only
 * category field appears or disappears as the role changes. Once data annotation validation
 * passes, Save sends the request, and only a success status leads on to the user list.
 */
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Services;
using System.Net.Http.Json;
using MelbeVio.Client.Shared;
using MelbeVio.Shared;

namespace MelbeVio.Client.Pages.Users;

[Authorize(Policy = "CanCreateUser")]
[Route("/users/create")]
[Layout(typeof(MainLayout))]
public class Create : ComponentBase
{
  /// <summary>
  /// This one instance is the EditForm model, the target of every input, and the body that Save
  /// posts, so the form state and the sent data are the same object.
  /// </summary>
  private CreateUserRequest _user = new();

  [Inject]
  private HttpClient Http { get; set; }

  [Inject]
  private ToastService ToastService { get; set; }

  [Inject]
  private VibrationService VibrationService { get; set; }

  [Inject]
  private ILocalStorageService LocalStorage { get; set; }

  [Inject]
  private NavigationManager Navigation { get; set; }

  [Inject]
  private AppState AppState { get; set; }

  [Inject]
  private IWebAssemblyHostEnvironment HostEnvironment { get; set; }

  /// <summary>
  /// Passed to the submit button as its busy flag; it is true only while Save awaits the POST.
  /// </summary>
  public bool IsSaving { get; set; }

  protected override void OnInitialized()
  {
    // Set once, on first initialization; nothing in this page resets it.
    AppState.GoBackEnabled = true;
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<EditForm>(0);
    builder.AddComponentParameter(1, "Model", _user);
    // Save runs only after the validators report no errors, so an invalid form never reaches the
    // API.
    builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
    // The edit context argument is ignored; the fragment always renders the same form body from
    // the current fields of _user.
    builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
    builder.CloseComponent();
  }

  private void BuildFormContent(RenderTreeBuilder builder)
  {
    builder.OpenComponent<DataAnnotationsValidator>(4);
    builder.CloseComponent();

    builder.OpenElement(5, "div");
    builder.AddAttribute(6, "class", "section full");

    builder.OpenElement(7, "div");
    builder.AddAttribute(8, "class", "section full");
    builder.AddMarkupContent(9, "<div class=\"section-title\">Roles</div>");
    builder.OpenElement(10, "div");
    builder.AddAttribute(11, "class", "wide-block p-0");
    builder.OpenElement(12, "div");
    builder.AddAttribute(13, "class", "input-list");
    builder.OpenComponent<InputRadioGroup<string>>(14);
    builder.AddComponentParameter(15, "Value", _user.Role);
    // Picking a radio stores its value in Role and re-renders the page, which brings the category
    // select below in or out.
    builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _user.Role = value));
    builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<string>>)(() => _user.Role));
    builder.AddComponentParameter(18, "ChildContent", (RenderFragment)(options =>
    {
      // Each role option takes ten sequence numbers from its base (0-9, 10-19, 20-29). These
      // belong to this nested fragment's own numbering, so they may overlap the outer ones, and a
      // new option needs a base ten past the last.
      BuildRoleOption(options, 0, "Driver", "Driver");
      BuildRoleOption(options, 10, "Pilot", "Pilot");
      BuildRoleOption(options, 20, "Desk", "Office");
    }));
    builder.CloseComponent();
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();

    builder.AddMarkupContent(19, "<div class=\"section-title\">Details</div>");
    builder.OpenElement(20, "div");
    builder.AddAttribute(21, "class", "wide-block pt-2 pb-2");

    // Each text field takes thirteen sequence numbers from its base (30-42, 50-62, 70-82), which
    // leaves room before 90.
    BuildTextField(builder, 30, "email", "Email", _user.Email, value => _user.Email = value, () => _user.Email);
    BuildTextField(builder, 50, "firstname", "First name", _user.FirstName, value => _user.FirstName = value, () => _user.FirstName);
    BuildTextField(builder, 70, "lastname", "Last name", _user.LastName, value => _user.LastName = value, () => _user.LastName);

    // Switching away from Pilot hides the select but leaves any chosen Category in _user, so it is
    // still posted.
    if (_user.Role == "Pilot")
    {
      builder.OpenElement(90, "div");
      builder.AddAttribute(91, "class", "form-group boxed");
      builder.OpenElement(92, "div");
      builder.AddAttribute(93, "class", "input-wrapper");
      builder.AddMarkupContent(94, "<label class=\"label\">Category</label>");
      builder.OpenElement(95, "select");
      builder.AddAttribute(96, "class", "form-control");
      builder.AddAttribute(97, "value", BindConverter.FormatValue(_user.Category));
      builder.AddAttribute(98, "onchange", EventCallback.Factory.CreateBinder(this, value => _user.Category = value, _user.Category));
      // The browser changes this element's value itself, so the next diff compares against what
      // the user picked instead of setting it again.
      builder.SetUpdatesAttributeName("value");
      builder.OpenElement(99, "option");
      // A value-less attribute renders an empty value, so choosing this entry binds an empty
      // string to Category.
      builder.AddAttribute(100, "value");
      builder.AddContent(101, "Please select...");
      builder.CloseElement();
      // Each option takes four sequence numbers (102-105, 106-109, 110-113), which is why the
      // validation message starts at 114.
      BuildCategoryOption(builder, 102, "A");
      BuildCategoryOption(builder, 106, "B");
      BuildCategoryOption(builder, 110, "C");
      builder.CloseElement();
      builder.OpenComponent<ValidationMessage<string>>(114);
      builder.AddComponentParameter(115, "For", (Expression<Func<string>>)(() => _user.Category));
      builder.CloseComponent();
      builder.CloseElement();
      builder.CloseElement();
    }

    builder.OpenElement(130, "div");
    builder.AddAttribute(131, "class", "form-group boxed");
    builder.OpenElement(132, "div");
    builder.AddAttribute(133, "class", "input-wrapper");
    builder.AddMarkupContent(134, "<label class=\"label\">Gender</label>");
    builder.OpenElement(135, "select");
    builder.AddAttribute(136, "class", "form-control");
    // Gender is nullable: the empty first option binds back as null, and the enum options carry
    // the member names that the binder parses.
    builder.AddAttribute(137, "value", BindConverter.FormatValue<Gender?>(_user.Gender));
    builder.AddAttribute(138, "onchange", EventCallback.Factory.CreateBinder<Gender?>(this, value => _user.Gender = value, _user.Gender));
    builder.SetUpdatesAttributeName("value");
    builder.OpenElement(139, "option");
    builder.AddAttribute(140, "value");
    builder.AddContent(141, "Please select...");
    builder.CloseElement();
    builder.OpenElement(142, "option");
    builder.AddAttribute(143, "value", Gender.Male);
    builder.AddContent(144, "Male");
    builder.CloseElement();
    builder.OpenElement(145, "option");
    builder.AddAttribute(146, "value", Gender.Female);
    builder.AddContent(147, "Female");
    builder.CloseElement();
    builder.CloseElement();
    builder.OpenComponent<ValidationMessage<Gender?>>(148);
    builder.AddComponentParameter(149, "For", (Expression<Func<Gender?>>)(() => _user.Gender));
    builder.CloseComponent();
    builder.CloseElement();
    builder.CloseElement();

    builder.CloseElement();
    builder.CloseElement();

    builder.OpenElement(160, "div");
    builder.AddAttribute(161, "class", "mt-2 ps-2 pe-2");
    builder.OpenComponent<SubmitButton>(162);
    // This is re-sent on every render, so the button shows its busy text while Save is waiting.
    builder.AddComponentParameter(163, "IsBusy", IsSaving);
    builder.AddComponentParameter(164, "Text", "Speichern");
    builder.AddComponentParameter(165, "BusyMessage", "Bitte warten...");
    builder.CloseComponent();
    builder.CloseElement();
  }

  /// <summary>
  /// The radio and its label share the role string as id and for, so clicking the label selects the
  /// radio; Value is what the enclosing group writes into Role.
  /// </summary>
  private static void BuildRoleOption(RenderTreeBuilder builder, int sequence, string role, string text)
  {
    builder.OpenElement(sequence, "div");
    builder.AddAttribute(sequence + 1, "class", "form-check");
    builder.OpenComponent<InputRadio<string>>(sequence + 2);
    builder.AddComponentParameter(sequence + 3, "id", role);
    builder.AddComponentParameter(sequence + 4, "class", "form-check-input");
    builder.AddComponentParameter(sequence + 5, "Value", role);
    builder.CloseComponent();
    builder.OpenElement(sequence + 6, "label");
    builder.AddAttribute(sequence + 7, "class", "form-check-label");
    builder.AddAttribute(sequence + 8, "for", role);
    builder.AddContent(sequence + 9, text);
    builder.CloseElement();
    builder.CloseElement();
  }

  /// <summary>
  /// value is the field's current content for this render, and setValue writes edits back into
  /// _user. valueExpression names the field, so the input and its ValidationMessage both match the
  /// errors DataAnnotationsValidator reports for it.
  /// </summary>
  private void BuildTextField(RenderTreeBuilder builder, int sequence, string id, string label, string value,
    Action<string> setValue, Expression<Func<string>> valueExpression)
  {
    builder.OpenElement(sequence, "div");
    builder.AddAttribute(sequence + 1, "class", "form-group boxed");
    builder.OpenElement(sequence + 2, "div");
    builder.AddAttribute(sequence + 3, "class", "input-wrapper");
    builder.AddMarkupContent(sequence + 4, $"<label class=\"label\" for=\"{id}\">{label}</label>");
    builder.OpenComponent<InputText>(sequence + 5);
    builder.AddComponentParameter(sequence + 6, "class", "form-control");
    builder.AddComponentParameter(sequence + 7, "id", id);
    builder.AddComponentParameter(sequence + 8, "Value", value);
    builder.AddComponentParameter(sequence + 9, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
    builder.AddComponentParameter(sequence + 10, "ValueExpression", valueExpression);
    builder.CloseComponent();
    builder.OpenComponent<ValidationMessage<string>>(sequence + 11);
    builder.AddComponentParameter(sequence + 12, "For", valueExpression);
    builder.CloseComponent();
    builder.CloseElement();
    builder.CloseElement();
  }

  private void BuildCategoryOption(RenderTreeBuilder builder, int sequence, string category)
  {
    builder.OpenElement(sequence, "option");
    // A false value drops the attribute, so only the option equal to the current Category is
    // marked; for example, Category "B" marks only the second option.
    builder.AddAttribute(sequence + 1, "selected", _user.Category == category ? "selected" : (object)false);
    builder.AddAttribute(sequence + 2, "value", category);
    builder.AddContent(sequence + 3, category);
    builder.CloseElement();
  }

  /// <summary>
  /// Because this runs as an EventCallback, the page re-renders at the first await, showing the
  /// busy button, and again when the handler finishes.
  /// </summary>
  private async Task Save()
  {
    try
    {
      IsSaving = true;

      var response = await Http.PostAsJsonAsync("/api/users", _user);
      // A non-success status throws here and skips the navigation. The finally block still clears
      // the busy flag, and the exception then leaves the handler.
      response.EnsureSuccessStatusCode();

      Navigation.NavigateTo("/users");
    }
    finally
    {
      IsSaving = false;
    }
  }
}
