namespace MelbeVio.Shared;

/// <summary>Role names; each name equals the value of the role claim.</summary>
public enum Role
{
    Pilot = 0,
    Driver = 1,
    Desk = 2,
    Admin = 3,
    LeadPilot = 4,
}
