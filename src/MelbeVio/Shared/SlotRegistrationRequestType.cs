/*
 * Request kinds; SignUp and Add are aliases that share SignIn's value, 0.
 */
namespace MelbeVio.Shared;

public enum SlotRegistrationRequestType
{
    SignIn = 0,
    SignOut = 1,

    SignUp = SignIn,
    Add = SignIn,
}
