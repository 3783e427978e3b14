/*
 * Holds one select option's value, display text, optional custom content and disabled flag.
 */
using Microsoft.AspNetCore.Components;

namespace ValdeRa.VelneNix.Components.Forms;

internal sealed class SbSelectOptionInfo<TValue>
{
    public TValue? Value { get; set; }
    public string? Text { get; set; }
    public RenderFragment? ChildContent { get; set; }
    public bool Disabled { get; set; }
}
