/*
 * A user's calendar sync setting: an id, a name and an on/off flag.
 */
namespace MelbeVio.Shared.Google;

public class CalendarSetting
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public bool SyncEnabled { get; set; }
}
