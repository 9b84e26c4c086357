/*
 * A slot on a date at a time, with its deadline, closing time, counts, registrations and tags;
 * DataStore stores only the slot's own fields and fills the counts on copies.
 */
namespace MelbeVio.Shared;

public class Slot
{
    /// <summary>
    /// Lets System.Text.Json build slots, as DataStore.Copy does, without going through the time
    /// constructor.
    /// </summary>
    public Slot() { }

    public Slot(TimeSpan time)
    {
        Time = time;
    }

    public Guid Id { get; set; }
    public DateTime Date { get; set; }
    public TimeSpan Time { get; set; }
    public bool IsMorning { get; set; }
    public DateTime SignInDeadline { get; set; }
    /// <summary>
    /// Null while the slot is open; seeding sets 20:00 on the slot's date for slots marked closed.
    /// </summary>
    public DateTime? ClosedAt { get; set; }
    public int PilotsCount { get; set; }
    public int PassengerCount { get; set; }
    public int CompletedCount { get; set; }
    public int FemalePilotsCount { get; set; }
    public int MalePilotsCount { get; set; }

    /// <summary>The signed-in user's own registration on this slot, if any.</summary>
    public SlotRegistration? SlotRegistration { get; set; }
    public List<SlotRegistration> SlotRegistrations { get; set; } = new();
    public List<Tag> Tags { get; set; } = new();
}
