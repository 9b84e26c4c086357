/*
 * Unit tests of the authorization policies from AddApplicationPolicies, checked through a real
 * IAuthorizationService built for each test instance without any app host. Role policies are tried
 * against every role and against no role. Flag policies are tried against true, false, unrelated
 * and other-flag claims. A user-name requirement is tried with listed, unlisted and missing names.
 */
using System.Security.Claims;
using MelbeVio.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace MelbeVio.Tests;

public class PolicyTests
{
    /// <summary>
    /// Every role is tried against every role policy, so a policy passes only if it allows exactly
    /// its listed roles.
    /// </summary>
    private static readonly string[] AllRoles = ["Pilot", "Driver", "Desk", "Admin", "LeadPilot"];

    private readonly IAuthorizationService _authorization;

    public PolicyTests()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddAuthorizationCore(options =>
        {
            options.AddApplicationPolicies();
            // The test registers this policy itself to exercise MultipleUserNamesHandler.
            options.AddPolicy("NamedUsers", policy => policy.AddRequirements(new MultipleUserNamesRequirement("anna", "ben")));
        });
        // Requirement-based policies fail unless a registered handler succeeds their requirement,
        // so all three handlers are added.
        services.AddSingleton<IAuthorizationHandler, IsBetaAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, IsAlphaAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, MultipleUserNamesHandler>();
        _authorization = services.BuildServiceProvider().GetRequiredService<IAuthorizationService>();
    }

    private static ClaimsPrincipal User(params Claim[] claims) =>
        new(new ClaimsIdentity(claims, "test", "name", "role"));

    private async Task<bool> Allowed(ClaimsPrincipal user, string policy) =>
        (await _authorization.AuthorizeAsync(user, policy)).Succeeded;

    [Theory]
    [InlineData("CanViewLogbook", "Pilot")]
    [InlineData("CanExportLog", "Pilot")]
    [InlineData("CanViewDocuments", "Pilot")]
    [InlineData("CanSyncCalendar", "Pilot")]
    [InlineData("CanViewAvailability", "Pilot,Desk")]
    [InlineData("CanViewSlotDetails", "Pilot,Driver,Desk,Admin")]
    [InlineData("CanViewBookingDetails", "Driver,Desk,Admin")]
    [InlineData("CanCheckInPassengers", "Driver,Desk")]
    [InlineData("CanManageUsers", "Admin")]
    [InlineData("CanCreateUser", "Admin")]
    [InlineData("CanViewAuditTrail", "Admin")]
    [InlineData("CanViewHangfire", "Admin")]
    public async Task RolePolicyAllowsExactlyItsRoles(string policy, string allowedRoles)
    {
        var allowed = allowedRoles.Split(',');
        foreach (var role in AllRoles)
        {
            // Being allowed must match being listed. The message names the policy and role on
            // failure.
            Assert.True(allowed.Contains(role) == await Allowed(User(new Claim("role", role)), policy), $"{policy} for {role}");
        }
        // A principal with no role is refused by every one of these policies.
        Assert.False(await Allowed(User(), policy), $"{policy} without a role");
    }

    [Theory]
    [InlineData("IsAlphaUser", "alpha")]
    [InlineData("CanViewMap", "alpha")]
    [InlineData("IsBetaUser", "beta")]
    public async Task FlagPolicyNeedsItsClaimTrue(string policy, string claim)
    {
        Assert.True(await Allowed(User(new Claim(claim, "true")), policy));
        Assert.False(await Allowed(User(new Claim(claim, "false")), policy));
        // An Admin role does not stand in for a flag.
        Assert.False(await Allowed(User(new Claim("role", "Admin")), policy));
        var other = claim == "alpha" ? "beta" : "alpha";
        // The other flag being true does not count.
        Assert.False(await Allowed(User(new Claim(other, "true")), policy));
    }

    [Theory]
    [InlineData("anna", true)]
    [InlineData("ben", true)]
    [InlineData("carl", false)]
    [InlineData(null, false)]
    public async Task UserNamesHandlerPassesListedNamesOnly(string? name, bool expected)
    {
        // A null name gives a principal with no name claim at all.
        var user = name == null ? User() : User(new Claim("name", name));
        Assert.Equal(expected, await Allowed(user, "NamedUsers"));
    }
}
