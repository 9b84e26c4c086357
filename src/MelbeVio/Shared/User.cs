/*
 * A user as shared with the client: names, contact, gender, address, roles, and lock and password
 * flags.
 */
using System.ComponentModel.DataAnnotations;

namespace MelbeVio.Shared;

public class User
{
    public string Id { get; set; } = "";
    [Required] public string FirstName { get; set; } = "";
    [Required] public string LastName { get; set; } = "";
    /// <summary>
    /// Not computed here; seeding sets it to the first and last name joined by a space.
    /// </summary>
    public string FullName { get; set; } = "";
    public string Email { get; set; } = "";
    public bool IsEmailConfirmed { get; set; }
    public string PhoneNumber { get; set; } = "";
    [Required] public Gender? Gender { get; set; }
    public string? Avatar { get; set; }
    public string? Category { get; set; }
    public Address? Address { get; set; }
    public List<string> Roles { get; set; } = new();
    public bool IsLockedOut { get; set; }
    /// <summary>
    /// Seeding sets it to true when the account's password is neither null nor empty.
    /// </summary>
    public bool HasPassword { get; set; }
}
