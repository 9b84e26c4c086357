/*
 * Pairs a pilot's full name with whether that pilot has confirmed.
 */
namespace MelbeVio.Shared;

public class PilotStatus
{
    public string FullName { get; set; } = "";
    public bool Confirmed { get; set; }
}
