/*
 * One pilot's registration on a slot, with profile details, scores, no-show counts, timestamps and
 * status; IsRequest and RequestType mark a pending sign-in or sign-out request.
 */
namespace MelbeVio.Shared;

public class SlotRegistration
{
    /// <summary>
    /// Holds the account id; seeding first reads a user name here and then replaces it with that
    /// account's id.
    /// </summary>
    public string PilotId { get; set; } = "";
    public Guid SlotId { get; set; }
    public Slot? Slot { get; set; }
    public string Fullname { get; set; } = "";
    public string FirstName { get; set; } = "";
    public string? Avatar { get; set; }
    public string? Category { get; set; }
    public int Handicap { get; set; }
    public int Score { get; set; }
    public int PaidNoShow { get; set; }
    public int UnpaidNoShow { get; set; }
    public DateTime? TimeOfRegistration { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public bool IsLead { get; set; }
    public bool IsBooked { get; set; }
    public bool OnRequest { get; set; }
    public bool IsRequest { get; set; }
    public SlotStatus Status { get; set; }
    public SlotRegistrationRequestType RequestType { get; set; }
}
