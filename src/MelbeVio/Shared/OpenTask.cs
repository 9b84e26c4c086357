/*
 * A to-do shown to the user: its type, its text and its date.
 */
namespace MelbeVio.Shared;

public class OpenTask
{
    public TaskType Type { get; set; }
    public string Description { get; set; } = "";
    public DateTime Date { get; set; }
}
