/*
 * Maps each policy name to the roles that may pass it, or to a claim-based requirement. A role
 * policy passes a user who holds any one of its listed roles. The alpha and beta requirements
 * succeed only through their handlers, so those handlers must be registered in the container, or
 * the claim-based policies deny everyone.
 */
using Microsoft.AspNetCore.Authorization;

namespace MelbeVio.Shared.Security;

public static class AuthorizationPolicies
{
    /// <summary>Registers every policy name the client uses, plus IsBetaUser.</summary>
    public static AuthorizationOptions AddApplicationPolicies(this AuthorizationOptions options)
    {
        // nameof gives the Role member's name, which must equal the role claim's value; renaming a
        // Role member changes which users a policy passes.
        const string pilot = nameof(Role.Pilot);
        const string driver = nameof(Role.Driver);
        const string desk = nameof(Role.Desk);
        const string admin = nameof(Role.Admin);

        options.AddPolicy("CanViewLogbook", policy => policy.RequireRole(pilot));
        options.AddPolicy("CanExportLog", policy => policy.RequireRole(pilot));
        options.AddPolicy("CanViewDocuments", policy => policy.RequireRole(pilot));
        options.AddPolicy("CanSyncCalendar", policy => policy.RequireRole(pilot));
        options.AddPolicy("CanViewAvailability", policy => policy.RequireRole(pilot, desk));
        options.AddPolicy("CanViewSlotDetails", policy => policy.RequireRole(pilot, driver, desk, admin));
        options.AddPolicy("CanViewBookingDetails", policy => policy.RequireRole(driver, desk, admin));
        options.AddPolicy("CanCheckInPassengers", policy => policy.RequireRole(driver, desk));
        options.AddPolicy("CanManageUsers", policy => policy.RequireRole(admin));
        options.AddPolicy("CanCreateUser", policy => policy.RequireRole(admin));
        options.AddPolicy("CanViewAuditTrail", policy => policy.RequireRole(admin));
        options.AddPolicy("CanViewHangfire", policy => policy.RequireRole(admin));
        // CanViewMap below uses the same alpha requirement, so it passes exactly the users that
        // IsAlphaUser passes.
        options.AddPolicy("IsAlphaUser", policy => policy.AddRequirements(new IsAlphaRequirement()));
        options.AddPolicy("CanViewMap", policy => policy.AddRequirements(new IsAlphaRequirement()));
        options.AddPolicy("IsBetaUser", policy => policy.AddRequirements(new IsBetaRequirement()));
        return options;
    }
}
