/*
 * Booking states; CheckedIn is the only member and has the value 0.
 */
namespace MelbeVio.Shared;

public enum BookingState
{
    CheckedIn = 0,
}
