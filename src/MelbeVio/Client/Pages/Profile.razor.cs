/*
 * Shows the signed-in user's profile page, built in code through a RenderTreeBuilder rather than
 * Razor markup. OnInitializedAsync loads the profile and address models from the API. Until both
 * are loaded, BuildRenderTree shows only a spinner; afterwards it draws an avatar, a profile form,
 * collapsible address and password forms, and a footer. Each form is an EditForm produced by
 * RenderForm, whose valid submit calls the matching save method; that method PUTs or POSTs the
 * bound model and shows a toast. The per-form busy flags are set around each request and passed
 * into the forms' submit buttons.
 */
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text.Json;
using MelbeVio.Client.Components;
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Infrastructure;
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
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;

namespace MelbeVio.Client.Pages;

[Authorize]
[Route("/profile")]
[Layout(typeof(MainLayout))]
public class Profile : ComponentBase
{
    [Inject]
    HttpClient Http { get; set; }

    [Inject]
    AppVersionInfo AppInfo {get;set;}

    [Inject]
    IWebAssemblyHostEnvironment Environment { get; set; }

    [Inject]
    public AuthenticationStateProvider StateProvider { get; set; }

    [Inject]
    IJSRuntime JSRuntime { get; set; }

    [Inject]
    ToastService ToastService { get; set; }

    [Inject]
    VibrationService VibrationService { get; set; }

    [Inject]
    ILocalStorageService LocalStorage { get; set; }

    [Inject]
    NavigationManager Navigation { get; set; }

    [Inject]
    AppState AppState { get; set; }

    [Inject]
    IWebAssemblyHostEnvironment HostEnvironment { get; set; }

    /// <summary>
    /// Busy flags for the four server actions. Each is set true before its request and reset in a
    /// finally block. Render passes the first three into a form as isBusy, so a submit button shows
    /// its busy message only while the flag is true during a render.
    /// </summary>
    public bool IsSavingProfile { get; set; }
    public bool IsSavingAddress { get; set; }
    public bool IsChangingPassword { get; set; }
    public bool IsRemovingLogin { get; set; }

    /// <summary>
    /// Both models stay null until OnInitializedAsync has fetched them, and rendering checks for
    /// that. _changePasswordModel starts as an empty instance so its form can render at once.
    /// </summary>
    private User _profileModel;
    private Address _addressModel;
    private ChangePassword _changePasswordModel = new();
    /// <summary>
    /// Read only by DeleteAccount, which clears it after sending it.
    /// </summary>
    private string _password;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Both fetches must have produced a value before any field is touched, because every field
        // lambda dereferences these models. If either result is still null, only the spinner is
        // rendered.
        if (_profileModel == null || _addressModel == null)
        {
            builder.OpenComponent<SpinnerWithOverlay>(0);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "section text-center mb-2");
        builder.OpenComponent<Avatar>(3);
        builder.AddComponentParameter(4, "Url", _profileModel.Avatar);
        builder.AddComponentParameter(5, "Size", 128);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "section full");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "wide-block pt-2 pb-2");
        // The busy flag is passed by value, so the submit button reflects it only as of this
        // render.
        RenderForm(builder, 10, _profileModel, SaveProfile, IsSavingProfile, RenderProfileFields);
        builder.CloseElement();
        builder.CloseElement();

        // The accordion body is a RenderFragment lambda. RenderForm inside it can start at
        // sequence 0 because the fragment builds its own frame range.
        RenderAccordion(builder, 11, "addressAccordion", "accordion001", "mail-outline", "Address",
            addressBuilder => RenderForm(addressBuilder, 0, _addressModel, SaveAddress, IsSavingAddress, RenderAddressFields));

        // The change-password form needs the current password, so it is offered only when the
        // profile reports that the account has one.
        if (_profileModel.HasPassword)
        {
            RenderAccordion(builder, 12, "changePasswordAccordion", "accordion003", "key-outline", "Change password",
                passwordBuilder => RenderForm(passwordBuilder, 0, _changePasswordModel, ChangePassword, IsChangingPassword, RenderChangePasswordFields));
        }

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "section mt-2 mb-2");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "copyright text-muted text-center");
        builder.AddMarkupContent(17, "\n      Copyright &copy; ");
        builder.AddMarkupContent(18, "<a href=\"https://flights.example\">Example Flights by Jane Doe</a> ");
        // The year is read at each render, so the footer follows the client clock.
        builder.AddContent(19, DateTime.Now.Year);
        builder.AddMarkupContent(20, "\n      <br>\n      ");
        builder.AddContent(21, Environment.Environment);
        builder.AddMarkupContent(22, "\n      <br>\n      ");
        builder.AddContent(23, AppInfo.BuildNumber);
        builder.AddContent(24, " - Commit ");
        builder.OpenElement(25, "a");
        builder.AddAttribute(26, "href", "https://github.com/example-user/flyapp/commit/" + AppInfo.GitHash);
        builder.AddAttribute(27, "target", "_blank");
        builder.AddContent(28, AppInfo.GitHash);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n      <br>\n      Powered by ");
        builder.AddContent(30, RuntimeInformation.FrameworkDescription);
        builder.AddMarkupContent(31, "\n      <br>\n      ");
        builder.OpenComponent<BuyMeACoffee>(32);
        builder.AddComponentParameter(33, "Height", 35);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The input fields and the email and gender blocks each sit in their own region (0 to 4). This
    /// keeps sequence numbers inside each block independent, so changing one block never shifts
    /// another block's numbering for the diff.
    /// </summary>
    private void RenderProfileFields(RenderTreeBuilder builder)
    {
        RenderInputField(builder, 0, "firstname", "First name", "text", false,
            () => _profileModel.FirstName, _profileModel.FirstName, value => _profileModel.FirstName = value);
        RenderInputField(builder, 1, "lastname", "Last name", null, false,
            () => _profileModel.LastName, _profileModel.LastName, value => _profileModel.LastName = value);

        builder.OpenRegion(2);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group boxed");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "input-wrapper");
        builder.AddMarkupContent(4, "<label class=\"label\" for=\"email\">Email</label>");
        // The two branches use different sequence numbers (7 versus 9) for the email input. When
        // IsEmailConfirmed flips, the renderer can then tell the two layouts apart instead of
        // patching one into the other.
        if (_profileModel.IsEmailConfirmed)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "input-group");
            RenderEmailInput(builder, 7);
            builder.AddMarkupContent(8, "<span class=\"input-group-text\"><ion-icon name=\"checkmark-circle-outline\" role=\"img\" class=\"md hydrated\"></ion-icon></span>");
            builder.CloseElement();
        }
        else
        {
            RenderEmailInput(builder, 9);
            builder.OpenElement(10, "button");
            // Offered only for unconfirmed addresses; the button type is "button" so a click does
            // not submit the surrounding EditForm.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendVerificationEmail));
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "btn btn-link ps-0");
            builder.AddContent(14, "Verifizierungs-E-Mail senden");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();

        builder.OpenRegion(3);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group boxed");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "input-wrapper");
        builder.AddMarkupContent(4, "<label class=\"label\">Gender</label>");
        builder.OpenElement(5, "select");
        builder.AddAttribute(6, "class", "form-control");
        // This is hand-written @bind for a nullable enum. FormatValue turns the current Gender
        // into the select's value text, and CreateBinder parses the posted text back into the
        // model on change. SetUpdatesAttributeName tells the renderer that onchange updates
        // "value", so it keeps the DOM value and its own copy in step.
        builder.AddAttribute(7, "value", BindConverter.FormatValue<Gender?>(_profileModel.Gender));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder<Gender?>(this, value => _profileModel.Gender = value, _profileModel.Gender));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(9, "option");
        // The empty value is the "nothing chosen" option, which the binder maps to a null Gender.
        // The other options' values must format the same way as FormatValue does for their choice
        // to show as selected.
        builder.AddAttribute(10, "value");
        builder.AddContent(11, "Please select...");
        builder.CloseElement();
        builder.OpenElement(12, "option");
        builder.AddAttribute(13, "value", Gender.Male);
        builder.AddContent(14, "Male");
        builder.CloseElement();
        builder.OpenElement(15, "option");
        builder.AddAttribute(16, "value", Gender.Female);
        builder.AddContent(17, "Female");
        builder.CloseElement();
        builder.CloseElement();
        // RenderValidationMessage is generic, so the same helper serves this Gender? field and the
        // string fields.
        RenderValidationMessage(builder, 18, () => _profileModel.Gender);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();

        RenderInputField(builder, 4, "phonenumber", "Phone number", null, false,
            () => _profileModel.PhoneNumber, _profileModel.PhoneNumber, value => _profileModel.PhoneNumber = value);
    }

    /// <summary>
    /// Split out because the email input is emitted in both the confirmed and unconfirmed branches.
    /// The region lets each caller place it at its own sequence number.
    /// </summary>
    private void RenderEmailInput(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<InputText>(0);
        builder.AddComponentParameter(1, "type", "email");
        builder.AddComponentParameter(2, "class", "form-control");
        builder.AddComponentParameter(3, "id", "email");
        builder.AddComponentParameter(4, "Value", _profileModel.Email);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _profileModel.Email = value));
        // ValueExpression is what lets InputText and ValidationMessage find the Email member in
        // the form's EditContext.
        builder.AddComponentParameter(6, "ValueExpression", (Expression<Func<string>>)(() => _profileModel.Email));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderAddressFields(RenderTreeBuilder builder)
    {
        RenderInputField(builder, 0, "street", "Street", null, false,
            () => _addressModel.Street, _addressModel.Street, value => _addressModel.Street = value);
        RenderInputField(builder, 1, "zip", "Zip", null, false,
            () => _addressModel.Zip, _addressModel.Zip, value => _addressModel.Zip = value);
        RenderInputField(builder, 2, "city", "City", null, false,
            () => _addressModel.City, _addressModel.City, value => _addressModel.City = value);
        RenderInputField(builder, 3, "country", "Country", null, false,
            () => _addressModel.Country, _addressModel.Country, value => _addressModel.Country = value);
    }

    private void RenderChangePasswordFields(RenderTreeBuilder builder)
    {
        RenderInputField(builder, 0, "oldPassword", "Current Password", "password", true,
            () => _changePasswordModel.OldPassword, _changePasswordModel.OldPassword, value => _changePasswordModel.OldPassword = value);
        RenderInputField(builder, 1, "newPassword", "New Password", "password", true,
            () => _changePasswordModel.NewPassword, _changePasswordModel.NewPassword, value => _changePasswordModel.NewPassword = value);
        RenderInputField(builder, 2, "confirmPassword", "Repeat Password", "password", true,
            () => _changePasswordModel.ConfirmPassword, _changePasswordModel.ConfirmPassword, value => _changePasswordModel.ConfirmPassword = value);
    }

    /// <summary>
    /// Renders a labelled InputText bound through three parts. Value gives the current text,
    /// ValueChanged writes edits back into the model, and valueExpression names the model member
    /// for validation. A null type leaves InputText's own default; autocompleteOff adds
    /// autocomplete="off". For example, the password fields pass "password" and true.
    /// </summary>
    private void RenderInputField(RenderTreeBuilder builder, int sequence, string id, string label, string type, bool autocompleteOff,
        Expression<Func<string>> valueExpression, string value, Action<string> valueChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group boxed");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "input-wrapper");
        // The id also serves as the label's for target, so the label and input stay linked.
        builder.AddMarkupContent(4, $"<label class=\"label\" for=\"{id}\">{label}</label>");
        builder.OpenComponent<InputText>(5);
        if (type != null)
        {
            builder.AddComponentParameter(6, "type", type);
        }
        builder.AddComponentParameter(7, "class", "form-control");
        builder.AddComponentParameter(8, "id", id);
        if (autocompleteOff)
        {
            builder.AddComponentParameter(9, "autocomplete", "off");
        }
        builder.AddComponentParameter(10, "Value", value);
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.AddComponentParameter(12, "ValueExpression", valueExpression);
        builder.CloseComponent();
        // The same expression drives the message, so errors attached to that member appear under
        // this field.
        RenderValidationMessage(builder, 13, valueExpression);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderValidationMessage<T>(RenderTreeBuilder builder, int sequence, Expression<Func<T>> field)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<ValidationMessage<T>>(0);
        builder.AddComponentParameter(1, "For", field);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps a set of fields in an EditForm over the given model. DataAnnotationsValidator checks
    /// the model's data-annotation attributes, and OnValidSubmit calls onValidSubmit only when that
    /// validation passes. The EditContext passed to ChildContent is not used; the fields fragment
    /// carries its own bindings. The Save button's IsBusy comes from the flag value captured at
    /// render time.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder, int sequence, object model, Func<Task> onValidSubmit, bool isBusy, RenderFragment fields)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", model);
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, onValidSubmit));
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<DataAnnotationsValidator>(0);
            formBuilder.CloseComponent();
            formBuilder.AddContent(1, fields);
            formBuilder.OpenElement(2, "div");
            formBuilder.AddAttribute(3, "class", "mt-2");
            formBuilder.OpenComponent<SubmitButton>(4);
            formBuilder.AddComponentParameter(5, "IsBusy", isBusy);
            formBuilder.AddComponentParameter(6, "Text", "Save");
            formBuilder.AddComponentParameter(7, "BusyMessage", "Please wait...");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits a Bootstrap-style accordion with one item. The header button's data-bs-target
    /// "#collapseId" must match the panel's id, and data-bs-parent must point at accordionId for
    /// the collapse script to toggle the right panel. The body fragment is placed inside the panel.
    /// </summary>
    private static void RenderAccordion(RenderTreeBuilder builder, int sequence, string accordionId, string collapseId, string icon, string title, RenderFragment body)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "section full mt-2 mb-2");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "accordion");
        builder.AddAttribute(4, "id", accordionId);
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "accordion-item");
        // The title and icon are interpolated straight into this markup string, so callers pass
        // fixed text.
        builder.AddMarkupContent(7, $"<div class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#{collapseId}\" aria-expanded=\"false\"><ion-icon name=\"{icon}\" role=\"img\" class=\"md hydrated\" aria-label=\"help circle outline\"></ion-icon>\n            {title}\n          </button></div>");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "id", collapseId);
        builder.AddAttribute(10, "class", "accordion-collapse collapse");
        builder.AddAttribute(11, "data-bs-parent", "#" + accordionId);
        builder.AddAttribute(12, "style");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "accordion-body");
        builder.AddContent(15, body);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The two requests run one after the other. If either throws (GetFromJsonAsync does so for a
    /// non-success status), the exception leaves this method and the model stays null.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _profileModel = await Http.GetFromJsonAsync<User>("/api/users/profile");
        _addressModel = await Http.GetFromJsonAsync<Address>("/api/users/address");
    }

    private async Task SaveProfile()
    {
        try
        {
            IsSavingProfile = true;
            // The address is stripped before the PUT, so this request carries only profile fields;
            // the address is saved on its own through SaveAddress.
            _profileModel.Address = null;

            var response = await Http.PutAsJsonAsync("/api/users", _profileModel);
            // A non-success status throws here, so the toast is skipped while the finally block
            // still clears the busy flag.
            response.EnsureSuccessStatusCode();
            ToastService.ShowToast("Profile has been saved");
        }
        finally
        {
            IsSavingProfile = false;
        }
    }

    private async Task SaveAddress()
    {
        try
        {
            IsSavingAddress = true;

            var response = await Http.PutAsJsonAsync("/api/users/address", _addressModel);
            response.EnsureSuccessStatusCode();
            ToastService.ShowToast("Address has been saved");
        }
        finally
        {
            IsSavingAddress = false;
        }
    }

    /// <summary>
    /// Has no busy flag and no try/finally; a failed status throws from EnsureSuccessStatusCode
    /// before the toast.
    /// </summary>
    private async Task SendVerificationEmail()
    {
        var response = await Http.GetAsync("/api/users/sendverificationemail");
        response.EnsureSuccessStatusCode();
        ToastService.ShowToast("Confirmation e-mail was sent to your address");
    }

    private async Task DeleteAccount()
    {
        // Sends the current password as an anonymous object, so the JSON body has a single
        // Password property.
        var response = await Http.PostAsJsonAsync("/api/users/deleteaccount", new
        {
            Password = _password
        });
        // Cleared before the status is checked, so the password does not outlive the request on
        // either outcome.
        _password = null;

        if (!response.IsSuccessStatusCode)
        {
            ToastService.ShowToast("Failed to delete account.");
            return;
        }

        // On success it goes through the authentication library's logout route rather than a plain
        // navigation, so the client-side sign-out runs for the now-deleted account.
        Navigation.NavigateToLogout("authentication/logout");
    }

    private async Task ChangePassword()
    {
        try
        {
            IsChangingPassword = true;
            var response = await Http.PostAsJsonAsync("/api/users/changepassword", _changePasswordModel);
            // Replacing the model clears all three password fields whether or not the change
            // succeeded. Failure is reported by toast rather than by exception.
            _changePasswordModel = new ChangePassword();

            if (!response.IsSuccessStatusCode)
            {
                ToastService.ShowToast("Failed to change password.");
                return;
            }

            ToastService.ShowToast("Your password has been changed.");
        }
        finally
        {
            IsChangingPassword = false;
        }
    }

    private async Task RemoveLogin(string loginProvider, string providerKey)
    {
        try
        {
            IsRemovingLogin = true;
            // Null arguments become empty strings first, because Uri.EscapeDataString rejects
            // null. Escaping keeps characters such as '&' or '=' in a provider key from breaking
            // the query string.
            await Http.DeleteAsync($"/api/users/removelogin?loginProvider={Uri.EscapeDataString(loginProvider ?? string.Empty)}&providerKey={Uri.EscapeDataString(providerKey ?? string.Empty)}");
            ToastService.ShowToast("Login removed.");
            // forceLoad reloads the page from the server, which rebuilds this component and runs
            // OnInitializedAsync again to fetch fresh data.
            Navigation.NavigateTo("/profile", true);
        }
        finally
        {
            IsRemovingLogin = false;
        }
    }
}
