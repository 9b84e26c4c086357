/*
 * Approves or rejects a registration request of the given type.
 */
namespace MelbeVio.Shared;

public class UpdateSlotRegistrationRequest
{
    public bool Approved { get; set; }
    public SlotRegistrationRequestType Type { get; set; }
}
