using System.ComponentModel.DataAnnotations;

namespace MelbeVio.Shared;

public class CreateUserRequest
{
    /// <summary>Role name: "Driver", "Pilot" or "Desk".</summary>
    [Required] public string Role { get; set; } = "";
    [Required, EmailAddress] public string Email { get; set; } = "";
    [Required] public string FirstName { get; set; } = "";
    [Required] public string LastName { get; set; } = "";
    /// <summary>"A", "B" or "C" for pilots; empty otherwise.</summary>
    public string Category { get; set; } = "";
    [Required] public Gender? Gender { get; set; }
}
