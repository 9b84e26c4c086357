/*
 * A sign-in request: a SignInTime choice with several dates or one date, chosen slots, a deadline,
 * an on-request flag and a comment.
 */
namespace MelbeVio.Shared;

public class SignInRequest
{
    public SignInTime SignInTime { get; set; }
    public DateTime[] Dates { get; set; } = [];
    public DateTime? Date { get; set; }
    public List<Guid> SlotIds { get; set; } = new();
    public DateTime SignInDeadline { get; set; }
    public bool OnRequest { get; set; }
    public string? Comment { get; set; }
}
