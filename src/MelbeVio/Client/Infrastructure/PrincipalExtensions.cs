/*
 * Extension methods read user profile values from a ClaimsPrincipal by claim type: email, given
 * and family name, role, id and email verification. All but IsEmailVerified throw
 * ArgumentNullException for a null principal, while IsEmailVerified returns false instead. A
 * missing claim generally yields null or a partial string rather than an exception. GetUserType is
 * the exception: it throws unless exactly one matching role claim exists.
 */
using System.Security.Claims;

namespace MelbeVio.Client.Infrastructure;

public static class PrincipalExtensions
{
    /// <summary>
    /// Role values that GetUserType accepts; any other role claims are ignored.
    /// </summary>
    private static readonly string[] Groups = new [] { "Pilot" };

    public static string GetEmail(this ClaimsPrincipal claimsPrincipal)
    {
        if (claimsPrincipal == null)
        {
            throw new ArgumentNullException(nameof(claimsPrincipal));
        }

        return claimsPrincipal.FindFirst("email")?.Value;
    }

    public static string GetInitials(this ClaimsPrincipal claimsPrincipal)
    {
        if (claimsPrincipal == null)
        {
            throw new ArgumentNullException(nameof(claimsPrincipal));
        }

        var firstName = claimsPrincipal.FindFirst("given_name")?.Value;
        var familyName = claimsPrincipal.FindFirst("family_name")?.Value;
        // Given "anna" and "smith" this returns "AS"; with one name missing the null part
        // concatenates as empty, so only one letter remains, and with both missing the result is
        // "".
        return firstName?.Substring(0, 1).ToUpper() + familyName?.Substring(0, 1).ToUpper();
    }


    public static string GetFullName(this ClaimsPrincipal claimsPrincipal)
    {
        if (claimsPrincipal == null)
        {
            throw new ArgumentNullException(nameof(claimsPrincipal));
        }

        var firstName = claimsPrincipal.FindFirst("given_name")?.Value;
        var familyName = claimsPrincipal.FindFirst("family_name")?.Value;
        // With both claims missing the result is a single space.
        return  firstName + " " + familyName;
    }

    public static string GetFirstName(this ClaimsPrincipal claimsPrincipal)
    {
        if (claimsPrincipal == null)
        {
            throw new ArgumentNullException(nameof(claimsPrincipal));
        }

        return claimsPrincipal.FindFirst("given_name")?.Value;
    }

    public static string GetUserType(this ClaimsPrincipal claimsPrincipal)
    {
        if (claimsPrincipal == null)
        {
            throw new ArgumentNullException(nameof(claimsPrincipal));
        }
        // Single throws when no role claim has a value in Groups, and also when more than one
        // does.
        string role = claimsPrincipal.Claims.Single(x => x.Type == "role" && Groups.Contains(x.Value)).Value;
        return role.ToDisplayUserType();
    }

    public static string GetUserId(this ClaimsPrincipal claimsPrincipal)
    {
        if (claimsPrincipal == null)
        {
            throw new ArgumentNullException(nameof(claimsPrincipal));
        }

        // The "id" claim wins, and "sub" is used only when "id" is absent.
        return claimsPrincipal.FindFirst("id")?.Value ?? claimsPrincipal.FindFirst("sub")?.Value;
    }

    public static bool IsEmailVerified(this ClaimsPrincipal claimsPrincipal)
    {
        if (claimsPrincipal == null)
        {
            return false;
        }

        // True only when the claim parses as a boolean true, case-insensitively; a missing claim
        // passes null to TryParse, which fails.
        return bool.TryParse(claimsPrincipal.FindFirst("email_verified")?.Value, out bool emailVerified) && emailVerified;
    }
}
