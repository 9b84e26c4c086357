/*
 * A Google calendar's id and summary, as listed for a user's linked account.
 */
namespace MelbeVio.Shared.Google;

public class Calendar
{
    public string Id { get; set; } = "";
    public string Summary { get; set; } = "";
}
