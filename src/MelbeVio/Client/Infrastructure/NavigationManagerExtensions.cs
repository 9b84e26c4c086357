/*
 * Reads one query-string parameter from the current URL and converts it to int, string or decimal,
 * reporting through the bool result whether a value of the requested type was found.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace MelbeVio.Client.Infrastructure;

public static class NavigationManagerExtensions
{
    public static bool TryGetQueryString<T>(this NavigationManager navManager, string key, out T value)
    {
        // A repeated key yields several values, and the implicit string conversion joins them with
        // commas, so "?page=2&page=3" gives "2,3", which int.TryParse rejects.
        if (QueryHelpers.ParseQuery(navManager.ToAbsoluteUri(navManager.Uri).Query).TryGetValue(key, out StringValues valueFromQueryString))
        {
            if (typeof(T) == typeof(int) && int.TryParse(valueFromQueryString, out int valueAsInt))
            {
                value = (T)(object)valueAsInt;
                return true;
            }

            if (typeof(T) == typeof(string))
            {
                value = (T)(object)valueFromQueryString.ToString();
                return true;
            }

            if (typeof(T) == typeof(decimal) && decimal.TryParse(valueFromQueryString, out decimal valueAsDecimal))
            {
                value = (T)(object)valueAsDecimal;
                return true;
            }
        }

        // Reached for a missing key, an unparsable value or any other T.
        value = default;
        return false;
    }
}
