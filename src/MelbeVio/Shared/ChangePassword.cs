/*
 * Password change form; validation requires all three fields and ConfirmPassword to equal
 * NewPassword.
 */
using System.ComponentModel.DataAnnotations;

namespace MelbeVio.Shared;

public class ChangePassword
{
    [Required] public string OldPassword { get; set; } = "";
    [Required] public string NewPassword { get; set; } = "";
    [Required, Compare(nameof(NewPassword))] public string ConfirmPassword { get; set; } = "";
}
