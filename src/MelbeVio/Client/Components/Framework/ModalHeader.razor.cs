/*
 * Header section of a modal; it renders the child markup passed in.
 */
using Microsoft.AspNetCore.Components;

namespace MelbeVio.Client.Components.Framework;

public partial class ModalHeader
{
    [Parameter] public RenderFragment ChildContent { get; set; }
}
