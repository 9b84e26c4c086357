/*
 * A slot cut down to its id, time and deadline, plus its registration and request flags.
 */
namespace MelbeVio.Shared;

public class SlimSlot
{
    public Guid Id { get; set; }
    public TimeSpan Time { get; set; }
    public bool IsRegistered { get; set; }
    public bool OnRequest { get; set; }
    public SlotRegistrationRequestType? RequestType { get; set; }
    public DateTime SignInDeadline { get; set; }
}
