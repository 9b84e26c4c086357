// Stands in for the missing MelbeVio server: the pilot, booking, task and flight endpoints.
using System.Security.Claims;
using MelbeVio.Shared;

namespace MelbeVio.Server.Endpoints;

public static class PilotEndpoints
{
    private static readonly string[] DeskRoles = [nameof(Role.Desk), nameof(Role.Admin)];

    // Flown as the Logbook colours it green: Confirmed (= Completed), DoubleAirTime and PaidNoShow; every other status is red.
    internal static readonly SlotStatus[] Flown = [SlotStatus.Completed, SlotStatus.DoubleAirTime, SlotStatus.PaidNoShow];

    /// <summary>Maps this group's endpoints on the /api group, which already requires a valid access token.</summary>
    public static void MapPilotEndpoints(this IEndpointRouteBuilder api)
    {
        // Id → name of the pilots, and of the lead-pilot candidates.
        api.MapGet("pilots", (DataStore store) => store.Read(() => Names(store, nameof(Role.Pilot))))
            .RequireAuthorization(policy => policy.RequireRole(DeskRoles));
        api.MapGet("pilots/leads", (DateTime date, DataStore store) => store.Read(() => Names(store, nameof(Role.LeadPilot))))
            .RequireAuthorization(policy => policy.RequireRole(DeskRoles));

        // The day's lead pilot id as raw text (read with GetStringAsync), empty when none.
        api.MapGet("pilots/lead", (DateTime date, DataStore store) =>
            Results.Text(store.Read(() => store.LeadPilots.GetValueOrDefault(date.Date)) ?? "", "text/plain"))
            .RequireAuthorization(policy => policy.RequireRole(DeskRoles));

        // Sets the day's lead pilot (an empty pilotId clears it); the slot lists give the lead the top priority.
        api.MapPost("pilots/lead", (DateTime date, string? pilotId, DataStore store) =>
        {
            if (string.IsNullOrEmpty(pilotId))
            {
                store.Write(() => store.LeadPilots.Remove(date.Date));
                return Results.Ok();
            }
            if (store.FindAccountById(pilotId) is not { } pilot)
            {
                return Results.NotFound();
            }
            store.Write(() => store.LeadPilots[date.Date] = pilot.Id);
            return Results.Ok();
        }).RequireAuthorization(policy => policy.RequireRole(DeskRoles));

        // One booking; the computed total is the sum of the passengers' costs, the amount due what the receipt lacks of it.
        api.MapGet("bookings/{id:guid}", (Guid id, DataStore store) => store.Read(() =>
        {
            if (store.Bookings.FirstOrDefault(x => x.Booking.Id == id) is not { } item)
            {
                return Results.NotFound();
            }
            var booking = DataStore.Copy(item.Booking);
            booking.TotalCost = booking.Passengers.Any(x => x.Cost != null) ? booking.Passengers.Sum(x => x.Cost ?? 0) : null;
            booking.AmountDue = (booking.TotalCost ?? booking.ReceiptTotal) - booking.ReceiptTotal;
            return Results.Ok(booking);
        })).RequireAuthorization("CanViewBookingDetails");

        // Checks the booking in.
        api.MapPost("bookings/{id:guid}/checkin", (Guid id, DataStore store) =>
        {
            var booking = store.Read(() => store.Bookings.FirstOrDefault(x => x.Booking.Id == id)?.Booking);
            if (booking == null)
            {
                return Results.NotFound();
            }
            store.Write(() => booking.State = BookingState.CheckedIn);
            return Results.Ok();
        }).RequireAuthorization("CanCheckInPassengers");

        // The days still to handle, per role, as Day tasks (never Confirm: the client builds those from api/slots/requests).
        api.MapGet("tasks/open", (DataStore store, ClaimsPrincipal user) => store.Read(() =>
        {
            var tasks = new List<OpenTask>();
            var pilotId = store.FindAccount(user)?.Id;
            foreach (var day in store.Slots.Where(x => x.Date <= DataStore.Today).GroupBy(x => x.Date).OrderBy(x => x.Key))
            {
                var slotIds = day.Select(x => x.Id).ToHashSet();
                var registrations = store.Registrations.Where(x => slotIds.Contains(x.SlotId) && SlotEndpoints.IsRegistered(x) && !x.OnRequest).ToList();
                if (DeskRoles.Any(user.IsInRole))
                {
                    // As the Day page: statuses first (the day must be over), then closing the day.
                    if (day.Key < DataStore.Today && registrations.Any(x => x.Status == SlotStatus.Pending))
                    {
                        tasks.Add(new OpenTask { Type = TaskType.Day, Date = day.Key, Description = "Set statuses" });
                    }
                    else if (day.Any(x => x.ClosedAt == null))
                    {
                        tasks.Add(new OpenTask { Type = TaskType.Day, Date = day.Key, Description = "Close the day" });
                    }
                }
                // As the slot list's "Approve slots?": every slot closed and one of the pilot's registrations not approved.
                if (user.IsInRole(nameof(Role.Pilot)) && day.All(x => x.ClosedAt != null) && registrations.Any(x => x.PilotId == pilotId && x.ApprovedAt == null))
                {
                    tasks.Add(new OpenTask { Type = TaskType.Day, Date = day.Key, Description = "Approve slots" });
                }
            }
            return tasks;
        }));

        // The caller's registered slots of a month, each with the caller's registration.
        api.MapGet("flights/{month:int}/{year:int}", (int month, int year, DataStore store, ClaimsPrincipal user) =>
        {
            var pilotId = store.FindAccount(user)?.Id;
            return store.Read(() => Registered(store, pilotId).Where(x => x.Slot.Date.Month == month && x.Slot.Date.Year == year).Select(x =>
            {
                var slot = DataStore.Copy(x.Slot);
                slot.SlotRegistration = DataStore.Copy(x.Registration);
                return slot;
            }).ToList());
        }).RequireAuthorization("CanViewLogbook");

        // Flights this month and year, and the next day (today or later) with registrations not yet flown or cancelled.
        api.MapGet("flights/stats", (DataStore store, ClaimsPrincipal user) =>
        {
            var pilotId = store.FindAccount(user)?.Id;
            var today = DataStore.Today;
            return store.Read(() =>
            {
                var registered = Registered(store, pilotId).ToList();
                var flown = registered.Where(x => Flown.Contains(x.Registration.Status) && x.Slot.Date.Year == today.Year).ToList();
                var next = registered.Where(x => x.Slot.Date >= today && x.Registration.Status == SlotStatus.Pending).GroupBy(x => x.Slot.Date).FirstOrDefault();
                return new FlightStatisticV2
                {
                    Month = flown.Count(x => x.Slot.Date.Month == today.Month),
                    Year = flown.Count,
                    NextSignedInDate = next == null ? null : new NextSignedInDay { Date = next.Key, Times = next.Select(x => x.Slot.Time).ToList(), IsTomorrow = next.Key == today.AddDays(1) },
                    IsNextSignedInDateConfirmed = next != null && pilotId != null && store.Confirmations.Contains((pilotId, next.Key))
                };
            });
        }).RequireAuthorization("CanViewLogbook");
    }

    private static Dictionary<string, string> Names(DataStore store, string role)
    {
        return store.Accounts.Where(x => x.User.Roles.Contains(role)).OrderBy(x => x.User.FullName).ToDictionary(x => x.Id, x => x.User.FullName);
    }

    // The pilot's registrations (pending sign-in requests left out) with their slots, by date and time. Call under the store's lock.
    private static IEnumerable<(SlotRegistration Registration, Slot Slot)> Registered(DataStore store, string? pilotId)
    {
        return store.Registrations.Where(x => x.PilotId == pilotId && SlotEndpoints.IsRegistered(x))
            .Join(store.Slots, x => x.SlotId, x => x.Id, (registration, slot) => (registration, slot))
            .OrderBy(x => x.slot.Date).ThenBy(x => x.slot.Time);
    }
}
