/*
 * Postal address whose four required parts default to empty; MainLayout shows onboarding while any
 * part is empty.
 */
using System.ComponentModel.DataAnnotations;

namespace MelbeVio.Shared;

public class Address
{
    [Required] public string Street { get; set; } = "";
    [Required] public string Zip { get; set; } = "";
    [Required] public string City { get; set; } = "";
    [Required] public string Country { get; set; } = "";
}
