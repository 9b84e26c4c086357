/*
 * Gender values; models hold Gender? so that [Required] can reject an unset one.
 */
namespace MelbeVio.Shared;

public enum Gender
{
    Male = 0,
    Female = 1,
}
