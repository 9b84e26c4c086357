using System.ComponentModel;
using System.Reflection;

namespace MelbeVio.Shared;

public static class EnumExtensions
{
    /// <summary>
    /// The [Description] text of the value, or its name. Aliases share one value, so every field
    /// with that value is looked at and the first description found wins.
    /// </summary>
    public static string GetDescription(this Enum value)
    {
        foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            if (Equals(field.GetValue(null), value)
                && field.GetCustomAttribute<DescriptionAttribute>() is { } description)
            {
                return description.Description;
            }
        }

        return value.ToString();
    }
}
