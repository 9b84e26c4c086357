using System.ComponentModel;

namespace MelbeVio.Shared;

/// <summary>
/// Status of a pilot on a slot. The desk sets the first names; the pilot views read the aliases,
/// which are the same values under other names. Names travel in URLs, so parse them with Enum.Parse.
/// </summary>
public enum SlotStatus
{
    [Description("Pending")] Pending = 0,
    [Description("Completed")] Completed = 1,
    [Description("Double air time")] DoubleAirTime = 2,
    [Description("No pax")] NoPax = 3,
    [Description("Bad weather")] BadWeather = 4,
    [Description("Paid no show")] PaidNoShow = 5,
    [Description("Unpaid no show")] UnpaidNoShow = 6,
    [Description("Not available")] NotAvailable = 7,
    [Description("Rejected")] Rejected = 8,

    Flown = Completed,
    Confirmed = Completed,
    FlownWithExtras = DoubleAirTime,
    Cancelled = NoPax,
    WeatherCancelled = BadWeather,
    NoShow = UnpaidNoShow,
    Declined = NotAvailable,
}
