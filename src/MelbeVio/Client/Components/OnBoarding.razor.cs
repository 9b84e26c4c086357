/*
 * Builds a two-step onboarding wizard in an overlay, writing the render tree by hand: the first
 * step edits the user's address and the second edits their profile. OnInitializedAsync loads both
 * models from the users API, and RenderSteps binds each one into its own EditForm through the
 * shared RenderForm helper. A valid submit PUTs that step's model back and then advances the
 * captured Wizard. Both save methods share the IsSaving flag, which drives the busy state of the
 * submit button.
 */
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Services;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace MelbeVio.Client.Components
{
    public class OnBoarding : ComponentBase
    {
        [Inject] public HttpClient Http { get; set; }

        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationStateTask { get; set; } = null!;

        [Inject] private ToastService ToastService { get; set; }
        [Inject] private VibrationService VibrationService { get; set; }
        [Inject] private ILocalStorageService LocalStorage { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private AppState AppState { get; set; }
        [Inject] private Microsoft.AspNetCore.Components.WebAssembly.Hosting.IWebAssemblyHostEnvironment HostEnvironment { get; set; }

        public System.Security.Claims.ClaimsPrincipal User { get; set; }

        /// <summary>
        /// Both models start as empty instances so the field renderers have objects to read before
        /// OnInitializedAsync replaces them with the loaded data.
        /// </summary>
        private Profile _profileModel = new();
        private Address _addressModel = new();

        [Parameter]
        public EventCallback OnCompleted { get; set; }

        /// <summary>
        /// True only while a save request is in flight; RenderForm passes it to SubmitButton as
        /// IsBusy.
        /// </summary>
        public bool IsSaving { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "onBoardingOverlay");
            builder.OpenComponent<Wizard>(2);
            // Passes this component's OnCompleted callback on to the Wizard, so the parent is
            // notified when the wizard completes.
            builder.AddAttribute(3, "OnCompleted", EventCallback.Factory.Create(this, OnCompleted));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderSteps);
            // The reference is assigned only after the Wizard has rendered; the save methods that
            // call OnBoardingWizard.Next run later, on a form submit.
            builder.AddComponentReferenceCapture(5, value => OnBoardingWizard = (Wizard)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The order of the two WizardStep components sets the step order: address first, then
        /// profile.
        /// </summary>
        private void RenderSteps(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"text-center\"><img src=\"/images/tenants/melbevio.png\" class=\"img-fluid\" style=\"max-height: 100px;\"></div>\n    <hr>\n    ");

            builder.OpenComponent<WizardStep>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(step =>
                RenderForm(step, "We need your contact information", _addressModel, SaveAddress, RenderAddressFields)));
            builder.CloseComponent();

            builder.AddMarkupContent(3, "\n    ");

            builder.OpenComponent<WizardStep>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(step =>
                RenderForm(step, "Just a few more details", _profileModel, SaveProfile, RenderProfileFields)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shared by both steps: the model, the submit handler and the fields fragment are the only
        /// things that differ between them.
        /// </summary>
        private void RenderForm(RenderTreeBuilder builder, string introText, object model, Func<Task> onValidSubmit, RenderFragment fields)
        {
            builder.AddMarkupContent(0, $"<p class=\"intro-text\">{introText}</p>\n      ");
            builder.OpenComponent<EditForm>(1);
            builder.AddAttribute(2, "Model", model);
            // Because the callback's receiver is this component, Blazor re-renders it around the
            // awaited save, so the IsSaving change shows up on the button.
            builder.AddAttribute(3, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, onValidSubmit));
            // The fields render inside the EditForm so that InputText and ValidationMessage pick
            // up its cascaded EditContext; the context argument itself is not read.
            builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                // DataAnnotationsValidator validates the model against its annotations, and
                // OnValidSubmit fires only when that validation passes.
                form.OpenComponent<DataAnnotationsValidator>(0);
                form.CloseComponent();

                // The region gives the fields fragment its own sequence-number space, so its
                // numbers, which start at 0, do not clash with the form's own numbers.
                form.OpenRegion(1);
                fields(form);
                form.CloseRegion();

                form.OpenElement(2, "div");
                form.AddAttribute(3, "class", "mt-2");
                form.OpenComponent<SubmitButton>(4);
                form.AddAttribute(5, "IsBusy", IsSaving);
                form.AddAttribute(6, "Text", "Next");
                form.AddAttribute(7, "BusyMessage", "Please wait...");
                form.CloseComponent();
                form.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void RenderAddressFields(RenderTreeBuilder builder)
        {
            RenderTextField(builder, 0, "street", "Street and Number", _addressModel.Street, value => _addressModel.Street = value, () => _addressModel.Street);
            RenderTextField(builder, 1, "zip", "ZIP", _addressModel.Zip, value => _addressModel.Zip = value, () => _addressModel.Zip);
            RenderTextField(builder, 2, "city", "City", _addressModel.City, value => _addressModel.City = value, () => _addressModel.City);
            RenderTextField(builder, 3, "country", "Country", _addressModel.Country, value => _addressModel.Country = value, () => _addressModel.Country);
        }

        private void RenderProfileFields(RenderTreeBuilder builder)
        {
            RenderTextField(builder, 0, "phoneNumber", "Phone number", _profileModel.PhoneNumber, value => _profileModel.PhoneNumber = value, () => _profileModel.PhoneNumber);

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "form-group boxed");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "input-wrapper");
            builder.AddMarkupContent(5, "<label class=\"label\">Gender</label>\n            ");

            builder.OpenElement(6, "select");
            builder.AddAttribute(7, "class", "form-control");
            // This is a hand-written two-way binding: the current Gender is formatted into the
            // value attribute, and onchange parses the selected string back into Gender?.
            builder.AddAttribute(8, "value", BindConverter.FormatValue(_profileModel.Gender));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder<Gender?>(this, value => _profileModel.Gender = value, _profileModel.Gender));
            // Tells the renderer that the onchange handler updates the value attribute, which
            // keeps the rendered selection in sync with the model.
            builder.SetUpdatesAttributeName("value");

            builder.OpenElement(10, "option");
            // An empty value binds back as null, so choosing "Please select..." clears Gender.
            builder.AddAttribute(11, "value", string.Empty);
            builder.AddContent(12, "Please select...");
            builder.CloseElement();

            builder.OpenElement(13, "option");
            // The option value is the enum member, which the onchange binder parses back into
            // Gender.
            builder.AddAttribute(14, "value", Gender.Male);
            builder.AddContent(15, "Male");
            builder.CloseElement();

            builder.OpenElement(16, "option");
            builder.AddAttribute(17, "value", Gender.Female);
            builder.AddContent(18, "Female");
            builder.CloseElement();

            builder.CloseElement();

            // The For expression points at the same property the select writes to, so validation
            // errors on Gender show here.
            builder.OpenComponent<ValidationMessage<Gender?>>(19);
            builder.AddAttribute(20, "For", (Expression<Func<Gender?>>)(() => _profileModel.Gender));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// value is shown in the input, setValue writes edits back to the model, and
        /// valueExpression names the property so that validation state and the ValidationMessage
        /// refer to the same field.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string id, string label, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            // Each field opens a region at its caller's sequence number, so every call can reuse
            // the inner numbers 0 to 12.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group boxed");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-wrapper");
            builder.AddMarkupContent(4, $"<label class=\"label\" for=\"{id}\">{label}</label>\n            ");

            builder.OpenComponent<InputText>(5);
            builder.AddAttribute(6, "class", "form-control");
            builder.AddAttribute(7, "id", id);
            builder.AddAttribute(8, "Value", value);
            builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(10, "ValueExpression", valueExpression);
            builder.CloseComponent();

            builder.OpenComponent<ValidationMessage<string>>(11);
            builder.AddAttribute(12, "For", valueExpression);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // Waits for the cascaded authentication state and keeps its principal.
            User = (await AuthenticationStateTask).User;

            // The two GETs run one after the other, and each replaces the empty placeholder model
            // created at construction.
            _profileModel = await Http.GetFromJsonAsync<Profile>("/api/users/profile");
            _addressModel = await Http.GetFromJsonAsync<Address>("/api/users/address");
        }

        /// <summary>
        /// SaveAddress saves the first step and then moves the wizard to the next step.
        /// </summary>
        private async Task SaveAddress()
        {
            try
            {
                IsSaving = true;

                // save the address
                var response = await Http.PutAsJsonAsync("/api/users/address", _addressModel);
                // This throws on a non-success status, so the wizard does not advance and the
                // exception propagates; the finally block still clears IsSaving.
                response.EnsureSuccessStatusCode();

                await OnBoardingWizard.Next();
            }
            finally
            {
                IsSaving = false;
            }
        }

        /// <summary>
        /// SaveProfile follows the same pattern for the second step: it PUTs the profile and then
        /// calls Next on the wizard.
        /// </summary>
        private async Task SaveProfile()
        {
            try
            {
                IsSaving = true;

                // save the profile
                var response = await Http.PutAsJsonAsync("/api/users/profile", _profileModel);
                response.EnsureSuccessStatusCode();

                await OnBoardingWizard.Next();
            }
            finally
            {
                IsSaving = false;
            }
        }

        /// <summary>
        /// Holds the Wizard instance captured during BuildRenderTree; the save methods call Next on
        /// it.
        /// </summary>
        Wizard OnBoardingWizard;
    }
}
