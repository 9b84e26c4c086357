/*
 * Maps a user type name to its German display label.
 */
namespace MelbeVio.Client
{
    public static class StringExtensions
    {
        public static string ToDisplayUserType(this String userType)
        {
            // Matching is exact and case-sensitive; any other value, including null, gives
            // "Unbekannt".
            return userType switch
            {
                "Student" => "Schüler",
                "Member" => "Member",
                "GuestStudent" => "Gast Schüler",
                "Pilot" => "Pilot",
                _ => "Unbekannt",
            };
        }
    }
}
