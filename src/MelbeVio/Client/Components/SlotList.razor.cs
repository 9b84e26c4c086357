/*
 * Shows the slots for one chosen date, fetched as JSON from the slots API, and lets the user open
 * a slot or close or approve the whole day. Load is the one fetch path. It runs on every parameter
 * change, on data-change notifications, after each day action and through Refresh, and each time
 * it replaces Slots and re-renders. The signed-in user is read once at initialisation.
 */
using MelbeVio.Client.Components.Framework;
using MelbeVio.Client.Services;
using MelbeVio.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using System.Net.Http.Json;
using System.Security.Claims;

namespace MelbeVio.Client.Components;

public partial class SlotList : DataComponent
{
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; }
    public ClaimsPrincipal User { get; set; }

    [Parameter]
    public EventCallback OnSlotStatusChanged { get; set; }
    [Parameter]
    public DateTime? Date { get; set; }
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

    private List<Slot> Slots { get; set; }

    private Modal CloseDayModal { get; set; }
    private Modal ApproveDayModal { get; set; }


    protected override async Task OnInitializedAsync()
    {
        // Awaits the cascaded authentication state a single time, so User is not refreshed if the
        // sign-in changes later.
        User = (await AuthenticationStateTask).User;
    }

    protected override async Task OnParametersSetAsync()
    {
        await Load();
    }

    /// <summary>
    /// async void, because this overrides the event handler signature; an exception thrown by Load
    /// here cannot be awaited by the caller, so it is caught and the list stays as it was.
    /// </summary>
    public override async void OnNotifyDataChanged(object sender, EventArgs eventArgs)
    {
        try
        {
            await Load();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private void HandleClick(MouseEventArgs t, Guid slotId)
    {
        Navigation.NavigateTo($"/slots/{slotId}");
    }

    private async Task CloseDay()
    {
        // The response status is not checked, so the list is reloaded whether or not the close
        // succeeded.
        await Http.PutAsync($"api/slots/close?date={Date?.ToString("yyyy-MM-dd")}", null);
        await Load();
    }
    private async Task ApproveDay()
    {
        await Http.PutAsync($"api/slotregistrations/approve?date={Date?.ToString("yyyy-MM-dd")}", null);
        await Load();
    }

    private async Task Load()
    {
        // With no date nothing is fetched and Slots keeps its previous value, which is null before
        // the first load; both button checks then return false.
        if (Date is null)
            return;

        Slots = await Http.GetFromJsonAsync<List<Slot>>("api/slots?date=" + Date?.ToString("yyyy-MM-dd"));

        StateHasChanged();
    }

    private bool ShowCloseDayButton()
    {
        // True when no registration that is not on request is Pending and at least one slot is
        // still open. For an empty list, both All calls return true, so the button stays hidden.
        return Slots?.SelectMany(x => x.SlotRegistrations.Where(y => !y.OnRequest)).All(x => x.Status != SlotStatus.Pending) == true && Slots?.All(x => x.ClosedAt != null) != true;
    }

    private bool ShowApproveDayButton()
    {
        // True once every slot is closed but at least one slot has a registration that is not on
        // request and has no ApprovedAt. For an empty list the first All is true, so this is
        // false.
        return Slots?.Where(x => x.SlotRegistration != null && !x.SlotRegistration.OnRequest).All(x => x.SlotRegistration.ApprovedAt != null) != true && Slots?.All(x => x.ClosedAt != null) == true;
    }

    public async Task Refresh()
    {
        await Load();
    }
}
