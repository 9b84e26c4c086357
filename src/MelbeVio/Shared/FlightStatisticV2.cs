/*
 * A month's flight statistic with the next signed-in day, that day's times and whether that day is
 * tomorrow.
 */
namespace MelbeVio.Shared;

public class FlightStatisticV2
{
    public int Month { get; set; }
    public int Year { get; set; }
    public NextSignedInDay? NextSignedInDate { get; set; }
    public bool IsNextSignedInDateConfirmed { get; set; }
}

public class NextSignedInDay
{
    public DateTime? Date { get; set; }
    public List<TimeSpan> Times { get; set; } = new();
    public bool IsTomorrow { get; set; }
}
