namespace MelbeVio.Shared;

public enum TaskType
{
    /// <summary>A to-do on a day; the client links it to that day.</summary>
    Day = 0,
    /// <summary>Pending slot requests; built by the client only, never sent by the server.</summary>
    Confirm = 1,
}
