namespace MelbeVio.Shared;

/// <summary>A browser push subscription as returned by the web push script.</summary>
public class PushSubscription
{
    public string Url { get; set; } = "";
    public string P256dh { get; set; } = "";
    public string Auth { get; set; } = "";
}
