/*
 * Phone and gender; either one missing makes MainLayout show onboarding.
 */
using System.ComponentModel.DataAnnotations;

namespace MelbeVio.Shared;

public class Profile
{
    [Required] public string PhoneNumber { get; set; } = "";
    [Required] public Gender? Gender { get; set; }
}
