// Stands in for the missing MelbeVio server: the slot, availability and slot registration endpoints.
using System.Security.Claims;
using MelbeVio.Shared;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace MelbeVio.Server.Endpoints;

public static class SlotEndpoints
{
    private static readonly string[] DeskRoles = [nameof(Role.Desk), nameof(Role.Admin)];
    private const string PilotRole = nameof(Role.Pilot);

    /// <summary>Maps this group's endpoints on the /api group, which already requires a valid access token.</summary>
    public static void MapSlotEndpoints(this IEndpointRouteBuilder api)
    {
        // The slots of a day.
        api.MapGet("slots", (DateTime date, DataStore store, ClaimsPrincipal user) =>
            store.Read(() => store.Slots.Where(x => x.Date == date.Date).OrderBy(x => x.Time).Select(x => SlotCopy(store, x, user)).ToList()));

        // The slot page.
        api.MapGet("slots/{id:guid}", (Guid id, DataStore store, ClaimsPrincipal user) =>
            store.Read(() => store.Slots.FirstOrDefault(x => x.Id == id) is { } slot ? Results.Ok(SlotCopy(store, slot, user)) : Results.NotFound()))
            .RequireAuthorization("CanViewSlotDetails");
        api.MapGet("slots/{slotId:guid}/bookings", (Guid slotId, DataStore store) =>
            store.Read(() => store.Bookings.Where(x => x.SlotId == slotId).Select(x => DataStore.Copy(x.Booking)).ToList()))
            .RequireAuthorization("CanViewSlotDetails");
        api.MapGet("slots/{slotId:guid}/slotregistrations", (Guid slotId, DataStore store) => store.Read(() =>
        {
            if (store.Slots.FirstOrDefault(x => x.Id == slotId) is not { } slot)
            {
                return Results.NotFound();
            }
            var registered = store.Registrations.Where(x => x.SlotId == slotId && IsRegistered(x)).ToList();
            var ordered = ByPriority(store, slot).Concat(registered.Where(x => x.OnRequest).OrderBy(x => x.TimeOfRegistration));
            return Results.Ok(ordered.Select(x => RegistrationCopy(store, x, slot)).ToList());
        })).RequireAuthorization("CanViewSlotDetails");

        // Statuses per slot, per pilot and per day (status by name).
        api.MapPut("slots/{slotId:guid}/{status}", (Guid slotId, string status, DataStore store) =>
            SetStatus(store, status, x => x.SlotId == slotId && !x.OnRequest))
            .RequireAuthorization(policy => policy.RequireRole(DeskRoles));
        api.MapPut("slots/{slotId:guid}/{status}/{pilotId:guid}", (Guid slotId, string status, string pilotId, DataStore store, ClaimsPrincipal user) =>
        {
            // As the client: once approved, only an Admin changes the status.
            var approved = store.Read(() => store.Registrations.Any(x => x.SlotId == slotId && SamePilot(x, pilotId) && x.ApprovedAt != null));
            return approved && !user.IsInRole(nameof(Role.Admin)) ? Results.Forbid() : SetStatus(store, status, x => x.SlotId == slotId && SamePilot(x, pilotId));
        }).RequireAuthorization(policy => policy.RequireRole(DeskRoles));
        api.MapPut("slots/all/{status}", (string status, DateTime date, DataStore store) =>
        {
            var slotIds = store.Read(() => store.Slots.Where(x => x.Date == date.Date).Select(x => x.Id).ToHashSet());
            return SetStatus(store, status, x => slotIds.Contains(x.SlotId) && !x.OnRequest);
        }).RequireAuthorization(policy => policy.RequireRole(DeskRoles));

        // Closes every slot of the day.
        api.MapPut("slots/close", (DateTime date, DataStore store) =>
        {
            store.Write(() =>
            {
                foreach (var slot in store.Slots.Where(x => x.Date == date.Date && x.ClosedAt == null))
                {
                    slot.ClosedAt = DataStore.Now;
                }
            });
            return Results.Ok();
        }).RequireAuthorization(policy => policy.RequireRole(DeskRoles));

        // One slot per day from Start to End (inclusive) for each time, all with the one deadline of the form.
        api.MapPost("slots", (CreateSlotsRequest request, DataStore store) =>
        {
            if (request.End.Date < request.Start.Date || request.Slots.Count == 0)
            {
                return Results.BadRequest();
            }
            var deadline = request.SignInDeadline != default ? request.SignInDeadline : request.SignInDeadlineDate.Date + request.SignInDeadlineTime;
            store.Write(() =>
            {
                for (var date = request.Start.Date; date <= request.End.Date; date = date.AddDays(1))
                {
                    foreach (var item in request.Slots.Where(x => !store.Slots.Any(y => y.Date == date && y.Time == x.Time)))
                    {
                        store.Slots.Add(new Slot(item.Time) { Id = Guid.NewGuid(), Date = date, IsMorning = item.IsMorning, SignInDeadline = deadline });
                    }
                }
            });
            return Results.Ok();
        }).RequireAuthorization(policy => policy.RequireRole(DeskRoles));

        // A pilot's sign-in, per day (SomeDays: SlotIds is the whole wanted set of the day) or for a range of dates.
        api.MapPost("slots/signin", (SignInBody request, DataStore store, ClaimsPrincipal user) =>
        {
            if (store.FindAccount(user) is not { } account)
            {
                return Results.NotFound();
            }
            var someDays = request.SignInTime == SignInTime.SomeDays;
            // The dates' wall-clock part as sent, whatever the offset.
            var dates = request.Dates.Select(x => x.DateTime.Date).ToHashSet();
            store.Write(() =>
            {
                foreach (var slot in store.Slots.Where(x => dates.Contains(x.Date)))
                {
                    var wanted = someDays ? request.SlotIds.Contains(slot.Id) : Selects(request.SignInTime, slot);
                    var registration = store.Registrations.FirstOrDefault(x => x.SlotId == slot.Id && x.PilotId == account.Id);
                    // After the deadline every change becomes a request; a pending request waits for the desk.
                    var locked = DataStore.Now >= slot.SignInDeadline;
                    if (registration is { IsRequest: true })
                    {
                        continue;
                    }
                    if (wanted && registration == null)
                    {
                        store.Registrations.Add(new SlotRegistration
                        {
                            PilotId = account.Id, SlotId = slot.Id, TimeOfRegistration = DataStore.Now, OnRequest = request.OnRequest,
                            IsRequest = locked, RequestType = SlotRegistrationRequestType.SignIn
                        });
                    }
                    else if (wanted && !locked)
                    {
                        registration!.OnRequest = request.OnRequest;
                    }
                    else if (!wanted && someDays && registration != null)
                    {
                        if (locked)
                        {
                            registration.IsRequest = true;
                            registration.RequestType = SlotRegistrationRequestType.SignOut;
                        }
                        else
                        {
                            store.Registrations.Remove(registration);
                        }
                    }
                }
            });
            return Results.Ok();
        }).RequireAuthorization(policy => policy.RequireRole(PilotRole));

        // Pending sign-in/sign-out requests, and approving or declining one.
        api.MapGet("slots/requests", (DataStore store) => store.Read(() => Requests(store, x => true)))
            .RequireAuthorization(policy => policy.RequireRole(DeskRoles));
        api.MapGet("slots/requests/{pilotId:guid}", (string pilotId, DataStore store) => store.Read(() => Requests(store, x => SamePilot(x, pilotId))))
            .RequireAuthorization(policy => policy.RequireRole(DeskRoles));
        api.MapGet("slots/myrequests", (DataStore store, ClaimsPrincipal user) =>
        {
            var pilotId = store.FindAccount(user)?.Id;
            return store.Read(() => Requests(store, x => x.PilotId == pilotId));
        });
        api.MapPut("slots/{slotId:guid}/requests/{pilotId:guid}", (Guid slotId, string pilotId, UpdateSlotRegistrationRequest request, DataStore store) =>
        {
            var registration = store.Read(() => store.Registrations.FirstOrDefault(x => x.SlotId == slotId && SamePilot(x, pilotId) && x.IsRequest));
            if (registration == null)
            {
                return Results.NotFound();
            }
            store.Write(() =>
            {
                // Approving a sign-in or declining a sign-out leaves an active registration; the other two remove the row.
                if (request.Approved == (registration.RequestType == SlotRegistrationRequestType.SignIn))
                {
                    registration.IsRequest = false;
                    registration.RequestType = default;
                }
                else
                {
                    store.Registrations.Remove(registration);
                }
            });
            return Results.Ok();
        }).RequireAuthorization(policy => policy.RequireRole(DeskRoles));

        // The tags of a day live on each of its slots.
        api.MapGet("slots/tags", (DateTime date, DataStore store) =>
            store.Read(() => store.Slots.Where(x => x.Date == date.Date).SelectMany(x => x.Tags).Select(DataStore.Copy).ToList()));
        api.MapPost("slots/tags", (DateTime date, [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] string? name, DataStore store) =>
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                store.Write(() =>
                {
                    foreach (var slot in store.Slots.Where(x => x.Date == date.Date && !x.Tags.Any(y => y.Name == name)))
                    {
                        slot.Tags.Add(new Tag { Name = name });
                    }
                });
            }
            return Results.Ok();
        }).RequireAuthorization(policy => policy.RequireRole(DeskRoles));
        api.MapDelete("slots/tags", (DateTime date, string? tagName, DataStore store) =>
        {
            store.Write(() =>
            {
                foreach (var slot in store.Slots.Where(x => x.Date == date.Date))
                {
                    slot.Tags.RemoveAll(x => x.Name == tagName);
                }
            });
            return Results.Ok();
        }).RequireAuthorization(policy => policy.RequireRole(DeskRoles));

        // The slots from today on.
        api.MapGet("availabilities", (DataStore store, ClaimsPrincipal user) =>
            store.Read(() => store.Slots.Where(x => x.Date >= DataStore.Today).OrderBy(x => x.Date).ThenBy(x => x.Time).Select(x => SlotCopy(store, x, user)).ToList()))
            .RequireAuthorization("CanViewAvailability");

        // Every slot of the day for one pilot (default, or empty pilotId: the caller).
        api.MapGet("slotregistrations", (DateTime date, string? pilotId, DataStore store, ClaimsPrincipal user) =>
        {
            var callerId = store.FindAccount(user)?.Id;
            if (string.IsNullOrEmpty(pilotId))
            {
                pilotId = callerId;
            }
            else if (!SamePilotId(pilotId, callerId) && !DeskRoles.Any(user.IsInRole))
            {
                return Results.Forbid();
            }
            return Results.Ok(store.Read(() => store.Slots.Where(x => x.Date == date.Date).OrderBy(x => x.Time).Select(slot =>
            {
                var registration = store.Registrations.FirstOrDefault(x => x.SlotId == slot.Id && SamePilot(x, pilotId));
                return new SlimSlot
                {
                    Id = slot.Id, Time = slot.Time, SignInDeadline = slot.SignInDeadline,
                    IsRegistered = registration != null && IsRegistered(registration),
                    OnRequest = registration?.OnRequest ?? false,
                    RequestType = registration is { IsRequest: true } ? registration.RequestType : null
                };
            }).ToList()));
        }).RequireAuthorization(policy => policy.RequireRole([PilotRole, .. DeskRoles]));

        // The desk signs a pilot in or out directly, whatever the deadline.
        api.MapPost("slotregistrations", (string? pilotId, Guid slotId, DataStore store) =>
        {
            var pilot = store.FindAccountById(pilotId);
            if (pilot == null || !store.Read(() => store.Slots.Any(x => x.Id == slotId)))
            {
                return Results.NotFound();
            }
            store.Write(() =>
            {
                if (store.Registrations.FirstOrDefault(x => x.SlotId == slotId && x.PilotId == pilot.Id) is { } registration)
                {
                    registration.IsRequest = false;
                    registration.RequestType = default;
                }
                else
                {
                    store.Registrations.Add(new SlotRegistration { PilotId = pilot.Id, SlotId = slotId, TimeOfRegistration = DataStore.Now });
                }
            });
            return Results.Ok();
        }).RequireAuthorization(policy => policy.RequireRole(DeskRoles));
        api.MapDelete("slotregistrations", (string? pilotId, Guid slotId, DataStore store) =>
        {
            store.Write(() => store.Registrations.RemoveAll(x => x.SlotId == slotId && SamePilot(x, pilotId)));
            return Results.Ok();
        }).RequireAuthorization(policy => policy.RequireRole(DeskRoles));

        // The pilot approves their registrations on the closed slots of a day.
        api.MapPut("slotregistrations/approve", (DateTime date, DataStore store, ClaimsPrincipal user) =>
        {
            var pilotId = store.FindAccount(user)?.Id;
            store.Write(() =>
            {
                var slotIds = store.Slots.Where(x => x.Date == date.Date && x.ClosedAt != null).Select(x => x.Id).ToHashSet();
                foreach (var registration in store.Registrations.Where(x => x.PilotId == pilotId && slotIds.Contains(x.SlotId) && IsRegistered(x) && !x.OnRequest && x.ApprovedAt == null))
                {
                    registration.ApprovedAt = DataStore.Now;
                }
            });
            return Results.Ok();
        }).RequireAuthorization(policy => policy.RequireRole(PilotRole));

        // The pilot confirms tomorrow's workday.
        api.MapPut("slotregistrations/confirm", (DataStore store, ClaimsPrincipal user) =>
        {
            if (store.FindAccount(user) is not { } account)
            {
                return Results.NotFound();
            }
            store.Write(() => store.Confirmations.Add((account.Id, DataStore.Today.AddDays(1))));
            return Results.Ok();
        }).RequireAuthorization(policy => policy.RequireRole(PilotRole));

        // The pilots registered tomorrow, each with their confirmation.
        api.MapGet("slotregistrations/tomorrow", (DataStore store) => store.Read(() =>
        {
            var tomorrow = DataStore.Today.AddDays(1);
            var slotIds = store.Slots.Where(x => x.Date == tomorrow).Select(x => x.Id).ToHashSet();
            return store.Registrations.Where(x => slotIds.Contains(x.SlotId) && IsRegistered(x)).Select(x => x.PilotId).Distinct()
                .Select(id => new PilotStatus { FullName = store.FindAccountById(id)?.User.FullName ?? "", Confirmed = store.Confirmations.Contains((id, tomorrow)) })
                .OrderBy(x => x.FullName).ToList();
        })).RequireAuthorization(policy => policy.RequireRole(DeskRoles));
    }

    /// <summary>
    /// A copy of the slot with its counts, its tags and the registrations the caller may see: Desk and Admin every
    /// registration (pending sign-in requests only their own), anyone else only their own. Call under the store's lock.
    /// </summary>
    internal static Slot SlotCopy(DataStore store, Slot slot, ClaimsPrincipal user)
    {
        var callerId = user.FindFirst("sub")?.Value;
        var seesAll = DeskRoles.Any(user.IsInRole);
        var registrations = store.Registrations.Where(x => x.SlotId == slot.Id).ToList();
        // Counts cover the registered pilots, not those on request.
        var pilots = registrations.Where(x => IsRegistered(x) && !x.OnRequest).Select(x => new { x.Status, store.FindAccountById(x.PilotId)?.User.Gender }).ToList();

        var copy = DataStore.Copy(slot);
        copy.PilotsCount = pilots.Count;
        copy.CompletedCount = pilots.Count(x => x.Status != SlotStatus.Pending);
        copy.FemalePilotsCount = pilots.Count(x => x.Gender == Gender.Female);
        copy.MalePilotsCount = pilots.Count(x => x.Gender == Gender.Male);
        copy.PassengerCount = store.Bookings.Where(x => x.SlotId == slot.Id).Sum(x => x.Booking.Passengers.Count);
        copy.SlotRegistrations = registrations.Where(x => SamePilotId(x.PilotId, callerId) || seesAll && IsRegistered(x)).Select(x => RegistrationCopy(store, x, slot)).ToList();
        copy.SlotRegistration = copy.SlotRegistrations.FirstOrDefault(x => SamePilotId(x.PilotId, callerId));
        return copy;
    }

    /// <summary>
    /// A copy of the registration with the pilot's name, category and no-show counts, IsLead (the day's lead pilot)
    /// and IsBooked (among the first registered pilots by priority, one per passenger). Call under the store's lock.
    /// </summary>
    internal static SlotRegistration RegistrationCopy(DataStore store, SlotRegistration registration, Slot slot)
    {
        var user = store.FindAccountById(registration.PilotId)?.User;
        var history = store.Registrations.Where(x => x.PilotId == registration.PilotId && IsRegistered(x)).ToList();
        var passengers = store.Bookings.Where(x => x.SlotId == slot.Id).Sum(x => x.Booking.Passengers.Count);

        var copy = DataStore.Copy(registration);
        copy.Fullname = user?.FullName ?? "";
        copy.FirstName = user?.FirstName ?? "";
        copy.Avatar = user?.Avatar;
        copy.Category = user?.Category;
        copy.PaidNoShow = history.Count(x => x.Status == SlotStatus.PaidNoShow);
        copy.UnpaidNoShow = history.Count(x => x.Status == SlotStatus.UnpaidNoShow);
        copy.IsLead = IsLead(store, registration.PilotId, slot.Date);
        copy.IsBooked = ByPriority(store, slot).Take(passengers).Contains(registration);
        return copy;
    }

    /// <summary>A registration that is not a pending sign-in request (a pending sign-out is still registered).</summary>
    internal static bool IsRegistered(SlotRegistration registration)
    {
        return !(registration.IsRequest && registration.RequestType == SlotRegistrationRequestType.SignIn);
    }

    // The slot's registered pilots not on request, the day's lead pilot first, then by time of registration.
    private static IEnumerable<SlotRegistration> ByPriority(DataStore store, Slot slot)
    {
        return store.Registrations.Where(x => x.SlotId == slot.Id && IsRegistered(x) && !x.OnRequest)
            .OrderByDescending(x => IsLead(store, x.PilotId, slot.Date)).ThenBy(x => x.TimeOfRegistration).ToList();
    }

    private static bool IsLead(DataStore store, string pilotId, DateTime date)
    {
        return store.LeadPilots.TryGetValue(date.Date, out var lead) && SamePilotId(lead, pilotId);
    }

    // Range sign-in: Day takes every slot of the day, DayForDayStay the morning slots (IsMorning) and
    // MidDayForDayStay the mid-day ones (not IsMorning).
    private static bool Selects(SignInTime signInTime, Slot slot)
    {
        return signInTime switch
        {
            SignInTime.Day => true,
            SignInTime.DayForDayStay => slot.IsMorning,
            SignInTime.MidDayForDayStay => !slot.IsMorning,
            _ => false
        };
    }

    private static List<SlotRegistration> Requests(DataStore store, Func<SlotRegistration, bool> filter)
    {
        return store.Registrations.Where(x => x.IsRequest && filter(x))
            .Join(store.Slots, x => x.SlotId, x => x.Id, (registration, slot) => (registration, slot))
            .OrderBy(x => x.slot.Date).ThenBy(x => x.slot.Time)
            .Select(x =>
            {
                var copy = RegistrationCopy(store, x.registration, x.slot);
                copy.Slot = DataStore.Copy(x.slot);
                return copy;
            }).ToList();
    }

    private static IResult SetStatus(DataStore store, string name, Func<SlotRegistration, bool> filter)
    {
        if (!Enum.TryParse<SlotStatus>(name, true, out var status) || !Enum.IsDefined(status))
        {
            return Results.BadRequest();
        }
        store.Write(() =>
        {
            foreach (var registration in store.Registrations.Where(x => IsRegistered(x) && filter(x)))
            {
                registration.Status = status;
            }
        });
        return Results.Ok();
    }

    private static bool SamePilot(SlotRegistration registration, string? pilotId)
    {
        return SamePilotId(registration.PilotId, pilotId);
    }

    private static bool SamePilotId(string? a, string? b)
    {
        return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>SignInRequest as sent; its dates as DateTimeOffset, so a date sent with an offset keeps its day.</summary>
    private sealed class SignInBody
    {
        public SignInTime SignInTime { get; set; }
        public DateTimeOffset[] Dates { get; set; } = [];
        public List<Guid> SlotIds { get; set; } = new();
        public bool OnRequest { get; set; }
    }
}
