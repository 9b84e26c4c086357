// Stands in for the missing MelbeVio server: documents and invoices, calendar sync, push subscriptions, map, and the /hangfire page.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MelbeVio.Shared;
using MelbeVio.Shared.Google;
using Calendar = MelbeVio.Shared.Google.Calendar;
using Microsoft.AspNetCore.Mvc;

namespace MelbeVio.Server.Endpoints;

public static class DocumentEndpoints
{
    // One-time values of the calendar consent links → the user and the time the value expires.
    private static readonly ConcurrentDictionary<string, (string UserId, DateTime Expires)> ConsentStates = new();

    /// <summary>Maps this group's endpoints on the /api group, which already requires a valid access token.</summary>
    public static void MapDocumentEndpoints(this IEndpointRouteBuilder api)
    {
        api.MapGet("documents", (ClaimsPrincipal user, DataStore store) =>
        {
            var months = Flights(store, store.FindAccount(user)?.Id, null).Select(x => new DateTime(x.Date.Year, x.Date.Month, 1)).Distinct();
            return months.Select(x => new Document
            {
                Name = $"Invoice {x:yyyy-MM} ({x.ToString("MMMM", CultureInfo.InvariantCulture)})",
                Year = x.Year,
                FileName = $"Invoice_{x.Month}_{x.Year}.pdf",
                Link = $"api/documents/invoice/{x.Month}/{x.Year}"
            }).ToList();
        }).RequireAuthorization("CanViewDocuments");

        api.MapGet("documents/invoice/{month:int}/{year:int}", (int month, int year, ClaimsPrincipal user, DataStore store) =>
        {
            var account = store.FindAccount(user);
            if (account is null)
            {
                return Results.NotFound();
            }
            if (month is < 1 or > 12 || year is < 1 or > 9999)
            {
                return Results.BadRequest("Unknown month.");
            }
            var start = new DateTime(year, month, 1);
            var flights = Flights(store, account.Id, start);
            var lines = new List<string>
            {
                "Invoice",
                "",
                $"Pilot:  {store.Read(() => account.User.FullName)}",
                $"Month:  {start.ToString("MMMM yyyy", CultureInfo.InvariantCulture)}",
                "",
                "Date        Time   Status"
            };
            lines.AddRange(flights.Select(x => $"{x.Date:dd.MM.yyyy}  {x.Time:hh\\:mm}  {x.Status.GetDescription()}"));
            lines.Add("");
            lines.Add($"Flights: {flights.Count}");
            return Results.File(Pdf(lines), "application/pdf", $"Invoice_{month}_{year}.pdf");
        }).RequireAuthorization("CanExportLog");

        // Settings fetches the setting, the connect link and the calendars for everyone; only switching sync needs the policy.
        api.MapGet("calendar/setting", (ClaimsPrincipal user, DataStore store) =>
            store.Read(() => store.CalendarSettings.TryGetValue(store.FindAccount(user)?.Id ?? "", out var setting) ? DataStore.Copy(setting) : new CalendarSetting()));

        api.MapPost("calendar/setting", (CalendarSetting setting, ClaimsPrincipal user, DataStore store) =>
        {
            var id = store.FindAccount(user)?.Id ?? "";
            return store.Write(() =>
            {
                var calendar = store.LinkedCalendars.GetValueOrDefault(id)?.FirstOrDefault(x => x.Id == setting.Id);
                if (calendar is null)
                {
                    return Results.BadRequest("Unknown calendar.");
                }
                store.CalendarSettings[id] = new CalendarSetting { Id = calendar.Id, Name = calendar.Summary, SyncEnabled = true };
                return Results.Ok();
            });
        }).RequireAuthorization("CanSyncCalendar");

        api.MapDelete("calendar/setting", (ClaimsPrincipal user, DataStore store) =>
            store.Write(() => store.CalendarSettings.Remove(store.FindAccount(user)?.Id ?? "")) ? Results.Ok() : Results.NotFound())
            .RequireAuthorization("CanSyncCalendar");

        // The consent page is a full-page navigation without the token, so the link carries a short-lived one-time value.
        api.MapGet("calendar/auth/google", (ClaimsPrincipal user, DataStore store, HttpRequest request) =>
        {
            foreach (var expired in ConsentStates.Where(x => x.Value.Expires < DateTime.UtcNow))
            {
                ConsentStates.TryRemove(expired.Key, out _);
            }
            var state = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            ConsentStates[state] = (store.FindAccount(user)?.Id ?? "", DateTime.UtcNow.AddMinutes(10));
            return Results.Text($"{request.PathBase}/calendar-consent?state={state}", "text/plain");
        });

        api.MapGet("calendar", (ClaimsPrincipal user, DataStore store) =>
            store.Read(() => DataStore.Copy(store.LinkedCalendars.GetValueOrDefault(store.FindAccount(user)?.Id ?? "") ?? new List<Calendar>())));

        api.MapPost("pushsubscription", (PushSubscription subscription, ClaimsPrincipal user, DataStore store) =>
        {
            var id = store.FindAccount(user)?.Id ?? "";
            store.Write(() =>
            {
                store.PushSubscriptions.RemoveAll(x => IsSame(x.Subscription, subscription));
                store.PushSubscriptions.Add(new UserPushSubscription(id, subscription));
            });
            return Results.Ok();
        });

        // The client sends this body with PascalCase names; the web defaults bind them case-insensitively.
        api.MapDelete("pushsubscription", ([FromBody] PushSubscription subscription, ClaimsPrincipal user, DataStore store) =>
        {
            var id = store.FindAccount(user)?.Id ?? "";
            return store.Write(() => store.PushSubscriptions.RemoveAll(x => x.UserId == id && IsSame(x.Subscription, subscription))) > 0 ? Results.Ok() : Results.NotFound();
        });

        // The key pair is made at start; the web root's script asks for the public key before it subscribes.
        using var vapid = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var point = vapid.ExportParameters(false).Q;
        var vapidPublicKey = Base64Url.EncodeToString([0x04, .. point.X!, .. point.Y!]);
        api.MapGet("pushsubscription/vapidpublickey", () => Results.Text(vapidPublicKey, "text/plain")).AllowAnonymous();

        api.MapPost("map/updateposition", (JsonElement position, ClaimsPrincipal user, DataStore store) =>
        {
            var id = store.FindAccount(user)?.Id ?? "";
            store.Write(() => store.LastPositions[id] = position.Clone());
            return Results.Ok();
        }).RequireAuthorization("CanViewMap");
    }

    /// <summary>Maps the pages outside /api: the calendar stand-in's consent page and /hangfire.</summary>
    public static void MapServicePages(this IEndpointRouteBuilder app)
    {
        app.MapGet("calendar-consent", (string? state, DataStore store) =>
        {
            var account = ConsentStates.TryGetValue(state ?? "", out var value) && value.Expires > DateTime.UtcNow ? store.FindAccountById(value.UserId) : null;
            if (account is null)
            {
                return Results.Content(Page("Calendar", "<p>This link has expired. Open Settings and connect again.</p>"), "text/html", statusCode: 400);
            }
            return Results.Content(Page("Calendar", $"<p>Let MelbeVio use the calendars of {WebUtility.HtmlEncode(account.User.Email)}?</p>"
                + $"<form method=\"post\"><input type=\"hidden\" name=\"state\" value=\"{state}\"><button>Allow</button> <a href=\"settings\">Cancel</a></form>"), "text/html");
        });

        app.MapPost("calendar-consent", async (HttpRequest request, DataStore store) =>
        {
            var form = await request.ReadFormAsync();
            var account = ConsentStates.TryRemove(form["state"].ToString(), out var value) && value.Expires > DateTime.UtcNow ? store.FindAccountById(value.UserId) : null;
            if (account is null)
            {
                return Results.Content(Page("Calendar", "<p>This link has expired. Open Settings and connect again.</p>"), "text/html", statusCode: 400);
            }
            // In this stub, allowing consent links two fixed calendars named after the account's
            // user name and full name, and Google is never contacted; with Google Calendar, the
            // calendar list comes from the Google account that gave consent.
            store.Write(() => store.LinkedCalendars[account.Id] = new List<Calendar>
            {
                new() { Id = $"{account.UserName}-primary", Summary = account.User.FullName },
                new() { Id = $"{account.UserName}-flights", Summary = "Flights" }
            });
            return Results.Redirect($"{request.PathBase}/settings");
        });

        // In this stub, /hangfire returns only a fixed notice page. The Hangfire dashboard, by
        // contrast, serves its own pages that list the background jobs at that path.
        app.MapGet("hangfire", () => Results.Content(Page("Hangfire", "<p>The job dashboard is not part of this stand-in server.</p>"), "text/html"));
    }

    // The pilot's flights (of the month starting at month, or all), oldest first.
    private static List<(DateTime Date, TimeSpan Time, SlotStatus Status)> Flights(DataStore store, string? pilotId, DateTime? month)
    {
        return store.Read(() => (from registration in store.Registrations
                                 where registration.PilotId == pilotId && PilotEndpoints.Flown.Contains(registration.Status)
                                 join slot in store.Slots on registration.SlotId equals slot.Id
                                 where month == null || (slot.Date.Year == month.Value.Year && slot.Date.Month == month.Value.Month)
                                 orderby slot.Date, slot.Time
                                 select (slot.Date, slot.Time, registration.Status)).ToList());
    }

    private static bool IsSame(PushSubscription a, PushSubscription b)
    {
        return a.Url == b.Url && a.Auth == b.Auth;
    }

    private static string Page(string title, string body)
    {
        return $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><base href=\"/\"><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>";
    }

    /// <summary>A plain PDF 1.4 of the lines in Courier, 50 lines a page.</summary>
    private static byte[] Pdf(IEnumerable<string> lines)
    {
        var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "", "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>" };
        var pages = new List<string>();
        foreach (var page in lines.Chunk(50))
        {
            var text = "BT /F1 10 Tf 14 TL 50 800 Td " + string.Concat(page.Select(x => $"({Escape(x)}) Tj T* ")) + "ET";
            objects.Add($"<< /Length {text.Length} >>\nstream\n{text}\nendstream");
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count} 0 R >>");
            pages.Add($"{objects.Count} 0 R");
        }
        objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", pages)}] /Count {pages.Count} >>";

        // Every character is one byte (Escape keeps Latin-1 only), so string lengths are byte offsets.
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        offsets.ForEach(x => pdf.Append($"{x:D10} 00000 n \n"));
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }

    private static string Escape(string text)
    {
        return string.Concat(text.Select(x => x switch { '\\' or '(' or ')' => $"\\{x}", > 'ÿ' or < ' ' => "?", _ => x.ToString() }));
    }
}
