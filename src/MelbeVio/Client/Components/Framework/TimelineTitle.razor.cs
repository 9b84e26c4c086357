using Microsoft.AspNetCore.Components;

namespace MelbeVio.Client.Components.Framework;

public partial class TimelineTitle
{
    /// <summary>
    /// The content to place as title.
    /// </summary>
    [Parameter] public RenderFragment ChildContent { get; set; }
}
