/*
 * Sign-in time choices whose Description texts GetDescription returns in place of the member
 * names.
 */
using System.ComponentModel;

namespace MelbeVio.Shared;

public enum SignInTime
{
    [Description("Mid-day for day stay")] MidDayForDayStay = 0,
    [Description("Day")] Day = 1,
    [Description("Day for day stay")] DayForDayStay = 2,
    [Description("Some days")] SomeDays = 3,
}
