namespace MelbeVio.Shared;

public class CreateSlotsRequest
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public DateTime SignInDeadlineDate { get; set; }
    public TimeSpan SignInDeadlineTime { get; set; }
    /// <summary>Set by the client from SignInDeadlineDate and SignInDeadlineTime.</summary>
    public DateTime SignInDeadline { get; set; }
    public List<Slot> Slots { get; set; } = new();
}
