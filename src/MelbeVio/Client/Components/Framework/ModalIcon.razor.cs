/*
 * Takes a modal icon's child content and a Class string as component parameters.
 */
using Microsoft.AspNetCore.Components;

namespace MelbeVio.Client.Components.Framework;

public partial class ModalIcon
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    [Parameter] public string Class { get; set; }
}
