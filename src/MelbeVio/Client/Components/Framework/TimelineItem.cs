using Microsoft.AspNetCore.Components;

namespace MelbeVio.Client.Components.Framework;

/// <summary>
/// A single item in the timeline. This component must be placed inside of the
/// timeline component.
///
/// <para>Note that when adding to this component you should use the TimelineTitle and TimelineContent
/// components inside of this component.</para>
/// </summary>
public partial class TimelineItem
{
    /// <summary>
    /// You can only put timeline item components inside of this component.
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public TimelineDot Dot { get; set; } = TimelineDot.Default;
    
    public enum TimelineDot
    {
        Default,
        Info,
        Warning,
        Danger,
        Success
    }

    /// <summary>
    /// CSS classes for the dot. Default, and any value outside the enum, give the plain dot with no
    /// colour class. For example, Warning gives "dot bg-warning".
    /// </summary>
    private string DotString => Dot switch
    {
        TimelineDot.Default => "dot",
        TimelineDot.Info => "dot bg-info",
        TimelineDot.Warning => "dot bg-warning",
        TimelineDot.Danger => "dot bg-danger",
        TimelineDot.Success => "dot bg-success",
        _ => "dot"
    };
}
