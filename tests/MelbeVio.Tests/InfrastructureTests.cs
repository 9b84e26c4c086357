/*
 * Unit-level checks of the client infrastructure. These cover CustomUserFactory turning the role
 * JSON into claims, the ClaimsPrincipal readers, query-string parsing on NavigationManager, and
 * HttpClientExtensions.GetFromJsonAsync returning default on 404 while throwing on other errors.
 * Principals are built straight from claim tuples whose null values are dropped, so a missing
 * claim can be tested.
 */
using System.Globalization;
using System.Security.Claims;
using System.Text.Json;
using MelbeVio.Client;
using MelbeVio.Client.Infrastructure;
using MelbeVio.Server;
using MelbeVio.Shared;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication.Internal;
using Microsoft.Extensions.DependencyInjection;

namespace MelbeVio.Tests;

public class InfrastructureTests : AppTest
{
    [Theory]
    [InlineData("[\"Pilot\",\"LeadPilot\"]", "Pilot,LeadPilot")]
    [InlineData("\"Desk\"", "Desk")]
    [InlineData(null, "")]
    public async Task UserFactorySplitsRolesIntoOneClaimEach(string? roles, string expected)
    {
        // The name is given as a JsonElement, the form the factory receives from deserialized
        // JSON.
        var account = new RemoteUserAccount { AdditionalProperties = new Dictionary<string, object> { ["name"] = Json("\"nina\"") } };
        if (roles != null)
        {
            // The role arrives either as a JSON array or as a single string. Both must yield one
            // role claim per value, and no role property must yield none.
            account.AdditionalProperties["role"] = Json(roles);
        }
        // NoTokens makes any use of the token provider throw.
        var user = await new CustomUserFactory(new NoTokens()).CreateUserAsync(account,
            new RemoteAuthenticationUserOptions { AuthenticationType = "oidc", NameClaim = "name", RoleClaim = "role" });
        Assert.Equal(expected, string.Join(',', user.FindAll("role").Select(x => x.Value)));
        // IsInRole succeeding shows that the claims use the identity's role claim type.
        Assert.All(expected.Split(',', StringSplitOptions.RemoveEmptyEntries), role => Assert.True(user.IsInRole(role)));
    }

    /// <summary>
    /// Full names join both parts with a space even when one is missing, giving "nina " or " ".
    /// Initials take the upper-cased first letters, so "nina" gives "N".
    /// </summary>
    [Theory]
    [InlineData("Nina", "Brunner", "Nina Brunner", "NB")]
    [InlineData("nina", null, "nina ", "N")]
    [InlineData(null, null, " ", "")]
    public void FullNameAndInitialsSkipMissingParts(string? given, string? family, string fullName, string initials)
    {
        var user = Principal(("given_name", given), ("family_name", family));
        Assert.Equal(fullName, user.GetFullName());
        Assert.Equal(initials, user.GetInitials());
    }

    [Theory]
    [InlineData("7", "9", "7")]
    [InlineData(null, "9", "9")]
    [InlineData(null, null, null)]
    public void UserIdPrefersIdOverSub(string? id, string? sub, string? expected)
    {
        // The id claim is preferred, sub is the fallback, and null is returned when both are
        // absent.
        Assert.Equal(expected, Principal(("id", id), ("sub", sub)).GetUserId());
    }

    [Theory]
    [InlineData("True", true)]
    [InlineData("false", false)]
    [InlineData("yes", false)]
    [InlineData(null, false)]
    public void EmailCountsAsVerifiedOnlyWithATrueClaim(string? claim, bool expected)
    {
        // "True" counts as verified, while "yes" and an absent claim do not.
        Assert.Equal(expected, Principal(("email_verified", claim)).IsEmailVerified());
    }

    [Fact]
    public void UserTypeNeedsExactlyOnePilotRoleAndReadersNeedAPrincipal()
    {
        // A Desk role alongside Pilot still gives "Pilot". A principal without Pilot throws.
        Assert.Equal("Pilot", Principal(("role", "Pilot"), ("role", "Desk")).GetUserType());
        Assert.Throws<InvalidOperationException>(() => Principal(("role", "Desk")).GetUserType());
        // A null principal makes GetEmail throw, whereas IsEmailVerified just returns false.
        Assert.Throws<ArgumentNullException>(() => ((ClaimsPrincipal)null!).GetEmail());
        Assert.False(((ClaimsPrincipal)null!).IsEmailVerified());
    }

    [Fact]
    public void QueryStringReadsIntStringAndDecimalOnly()
    {
        // The decimal separator comes from the current culture and is URL-escaped, so "2" plus the
        // separator plus "5" parses as 2.5 under any culture.
        var separator = Uri.EscapeDataString(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        Navigation.NavigateTo($"/day?id=5&name=ab&price=2{separator}5&bad=x&twice=5&twice=6");
        Assert.True(Navigation.TryGetQueryString("id", out int id) && id == 5);
        Assert.True(Navigation.TryGetQueryString("name", out string name) && name == "ab");
        Assert.True(Navigation.TryGetQueryString("price", out decimal price) && price == 2.5m);
        // An unparsable value returns false and leaves the out value at 0.
        Assert.False(Navigation.TryGetQueryString("bad", out int bad) || bad != 0);
        // A key given twice is not read.
        Assert.False(Navigation.TryGetQueryString("twice", out int _));
        Assert.False(Navigation.TryGetQueryString("missing", out string _));
        // Guid is not among the supported types, so the call returns false.
        Assert.False(Navigation.TryGetQueryString("id", out Guid _));
    }

    [Fact]
    public async Task GetFromJsonGivesDefaultOn404AndThrowsOnOtherErrors()
    {
        SignIn("pilot.a");
        var http = Services.GetRequiredService<HttpClient>();
        var id = Read(s => s.Slots.First(x => x.Date == DataStore.Today).Id);
        // A random id gives a 404, which is returned as null.
        Assert.Null(await HttpClientExtensions.GetFromJsonAsync<Slot>(http, $"api/slots/{Guid.NewGuid()}"));
        Assert.Equal(id, (await HttpClientExtensions.GetFromJsonAsync<Slot>(http, $"api/slots/{id}")).Id);
        // Tomorrow's pilots are the desk's: a pilot is refused.
        await Assert.ThrowsAsync<HttpRequestException>(() => HttpClientExtensions.GetFromJsonAsync<List<PilotStatus>>(http, "api/slotregistrations/tomorrow"));
    }

    private static JsonElement Json(string json) => JsonSerializer.Deserialize<JsonElement>(json);

    private static ClaimsPrincipal Principal(params (string Type, string? Value)[] claims) =>
        new(new ClaimsIdentity(claims.Where(x => x.Value != null).Select(x => new Claim(x.Type, x.Value!)), "test", "name", "role"));

    /// <summary>
    /// Stands in for the accessor that the factory's constructor needs. Reading TokenProvider
    /// throws.
    /// </summary>
    private class NoTokens : IAccessTokenProviderAccessor
    {
        public IAccessTokenProvider TokenProvider => throw new NotSupportedException();
    }
}
