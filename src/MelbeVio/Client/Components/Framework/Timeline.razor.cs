/*
 * Container for a timeline; its only parameter is the child markup.
 */
using Microsoft.AspNetCore.Components;

namespace MelbeVio.Client.Components.Framework;

public partial class Timeline
{
    [Parameter]
    public RenderFragment ChildContent { get; set; }
}
