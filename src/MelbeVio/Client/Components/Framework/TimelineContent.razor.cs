using Microsoft.AspNetCore.Components;

namespace MelbeVio.Client.Components.Framework;

public partial class TimelineContent
{
    /// <summary>
    /// The content to show in the section.
    /// </summary>
    [Parameter] public RenderFragment ChildContent { get; set; }
}
