/*
 * Carries a booking, with its contact details, costs, state and passengers, between client and
 * server as JSON.
 */
using System.Text.Json.Serialization;

namespace MelbeVio.Shared;

public class Booking
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string? BookingNumber { get; set; }
    public string? DashboardUrl { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Affiliate { get; set; }
    public string? MeetingPoint { get; set; }
    public string? Note { get; set; }
    public decimal? TotalCost { get; set; }
    public decimal ReceiptTotal { get; set; }
    public decimal AmountDue { get; set; }
    public BookingState? State { get; set; }
    /// <summary>
    /// Starts as an empty list, so a booking whose JSON has no passengers can still be enumerated
    /// without a null check.
    /// </summary>
    public List<Passenger> Passengers { get; set; } = new();

    // Swipe state of the booking list; never sent.
    [JsonIgnore] public bool LeftActionActive { get; set; }
    [JsonIgnore] public bool RightActionActive { get; set; }
}

public class Passenger
{
    public decimal? Cost { get; set; }
}
