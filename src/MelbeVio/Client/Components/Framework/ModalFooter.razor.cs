/*
 * Footer section of a modal; it renders the child markup passed in.
 */
using Microsoft.AspNetCore.Components;

namespace MelbeVio.Client.Components.Framework;

public partial class ModalFooter
{
    [Parameter] public RenderFragment ChildContent { get; set; }
}
