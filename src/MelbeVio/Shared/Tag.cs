/*
 * A named tag on a slot; seeding builds the tags from plain names.
 */
namespace MelbeVio.Shared;

public class Tag
{
    public string Name { get; set; } = "";
}
