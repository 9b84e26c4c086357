// Stands in for the missing MelbeVio server: the in-memory data, seeded from seed.json at start.
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using MelbeVio.Shared;
using MelbeVio.Shared.Google;
using Microsoft.AspNetCore.SignalR;

namespace MelbeVio.Server;

/// <summary>A user as the server keeps it: the shared User (profile, address, roles, category, lock) plus what only the server knows.</summary>
public class Account
{
    public User User { get; set; } = new();
    public string UserName { get; set; } = "";
    public string? Password { get; set; }
    public bool Alpha { get; set; }
    public bool Beta { get; set; }

    public string Id => User.Id;
}

public record SlotBooking(Guid SlotId, Booking Booking);

public record UserPushSubscription(string UserId, PushSubscription Subscription);

/// <summary>
/// All data of the server. Read under <see cref="Read{T}"/> (or lock <see cref="Sync"/>); change it under
/// <see cref="Write(Action)"/>, which tells every client of the hub afterwards. Stored objects hold only their own
/// fields (a Slot its date, time, deadline, ClosedAt and Tags; a SlotRegistration its pilot, slot, status and
/// request fields); fill derived fields on a <see cref="Copy{T}"/>, not on the stored object.
/// </summary>
public class DataStore
{
    public static readonly TimeZoneInfo TimeZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Zurich");

    private static readonly JsonSerializerOptions SeedOptions = new(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip, Converters = { new JsonStringEnumConverter() } };

    private readonly IHubContext<DataHub> _hub;

    public DataStore(IHubContext<DataHub> hub, IWebHostEnvironment environment)
    {
        _hub = hub;
        Seed(Path.Combine(environment.ContentRootPath, "seed.json"));
    }

    public object Sync { get; } = new();

    public List<Account> Accounts { get; } = new();
    public List<Slot> Slots { get; } = new();
    // RequestType/IsRequest: a pending sign-in (not yet registered) or sign-out (still registered) request.
    public List<SlotRegistration> Registrations { get; } = new();
    public List<SlotBooking> Bookings { get; } = new();
    // Date → pilot id.
    public Dictionary<DateTime, string> LeadPilots { get; } = new();
    // Workdays a pilot confirmed.
    public HashSet<(string PilotId, DateTime Date)> Confirmations { get; } = new();
    public List<UserPushSubscription> PushSubscriptions { get; } = new();
    // User id → calendar setting, and → calendars of the linked account.
    public Dictionary<string, CalendarSetting> CalendarSettings { get; } = new();
    public Dictionary<string, List<Calendar>> LinkedCalendars { get; } = new();
    // User id → last position as posted.
    public Dictionary<string, JsonElement> LastPositions { get; } = new();

    /// <summary>Wall-clock time in Europe/Zurich, the zone the client reads deadlines in.</summary>
    public static DateTime Now => DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZone), DateTimeKind.Unspecified);

    public static DateTime Today => Now.Date;

    public T Read<T>(Func<T> read)
    {
        lock (Sync)
        {
            return read();
        }
    }

    public void Write(Action write)
    {
        lock (Sync)
        {
            write();
        }
        Changed();
    }

    public T Write<T>(Func<T> write)
    {
        T result;
        lock (Sync)
        {
            result = write();
        }
        Changed();
        return result;
    }

    /// <summary>Tells every connected client that data changed.</summary>
    public void Changed()
    {
        _ = _hub.Clients.All.SendAsync("DataChanged");
    }

    /// <summary>A deep copy, to fill derived fields on or to hand out.</summary>
    public static T Copy<T>(T value)
    {
        return JsonSerializer.Deserialize<T>(JsonSerializer.SerializeToUtf8Bytes(value))!;
    }

    public Account? FindAccount(string? userNameOrEmail)
    {
        lock (Sync)
        {
            return Accounts.FirstOrDefault(x => string.Equals(x.UserName, userNameOrEmail, StringComparison.OrdinalIgnoreCase))
                ?? Accounts.FirstOrDefault(x => string.Equals(x.User.Email, userNameOrEmail, StringComparison.OrdinalIgnoreCase));
        }
    }

    public Account? FindAccountById(string? id)
    {
        lock (Sync)
        {
            return Accounts.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The account of the caller (the token's sub claim).</summary>
    public Account? FindAccount(ClaimsPrincipal principal)
    {
        return FindAccountById(principal.FindFirst("sub")?.Value);
    }

    private void Seed(string path)
    {
        var seed = JsonSerializer.Deserialize<SeedFile>(File.ReadAllText(path), SeedOptions)!;
        var today = Today;

        foreach (var account in seed.Users)
        {
            var user = account.User;
            user.FullName = $"{user.FirstName} {user.LastName}";
            user.HasPassword = !string.IsNullOrEmpty(account.Password);
            Accounts.Add(account);
        }

        string PilotId(string userName) => Accounts.Single(x => x.UserName == userName).Id;

        foreach (var item in seed.Slots)
        {
            var date = today.AddDays(item.Day);
            var slot = new Slot(item.Time)
            {
                Id = Guid.NewGuid(),
                Date = date,
                IsMorning = item.IsMorning,
                SignInDeadline = date.AddDays(item.DeadlineDay) + item.DeadlineTime,
                ClosedAt = item.Closed ? date.AddHours(20) : null,
                Tags = item.Tags.Select(x => new Tag { Name = x }).ToList()
            };
            Slots.Add(slot);

            var registered = slot.SignInDeadline.AddDays(-2);
            foreach (var registration in item.Registrations)
            {
                registration.PilotId = PilotId(registration.PilotId);
                registration.SlotId = slot.Id;
                registration.TimeOfRegistration = registered = registered.AddMinutes(17);
                registration.ApprovedAt = item.Approved ? slot.ClosedAt?.AddHours(1) : null;
                Registrations.Add(registration);
            }
            foreach (var booking in item.Bookings)
            {
                booking.Id = Guid.NewGuid();
                Bookings.Add(new SlotBooking(slot.Id, booking));
            }
        }

        foreach (var (day, userName) in seed.LeadPilots)
        {
            LeadPilots[today.AddDays(day)] = PilotId(userName);
        }
    }

    // The seed file: users as accounts; slots by day offset from the start date, with the pilots' user names.
    private class SeedFile
    {
        public List<Account> Users { get; set; } = new();
        public List<SeedSlot> Slots { get; set; } = new();
        public Dictionary<int, string> LeadPilots { get; set; } = new();
    }

    private class SeedSlot
    {
        public int Day { get; set; }
        public TimeSpan Time { get; set; }
        public bool IsMorning { get; set; }
        public int DeadlineDay { get; set; }
        public TimeSpan DeadlineTime { get; set; }
        public bool Closed { get; set; }
        public bool Approved { get; set; }
        public List<string> Tags { get; set; } = new();
        public List<SlotRegistration> Registrations { get; set; } = new();
        public List<Booking> Bookings { get; set; } = new();
    }
}
