/*
 * Renders a single empty, aria-hidden div as a loading placeholder. Its shape comes from the
 * variant and animation classes, and its size from the inline style built by GetStyle.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Feedback;

public class SbSkeleton : ComponentBase
{
    [Parameter] public SbSkeletonVariant Variant { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? BorderRadius { get; set; }
    [Parameter] public bool Animation { get; set; } = true;
    [Parameter] public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // When Animation is false, the empty slot leaves a double space in the class list, which
        // has no effect.
        builder.AddAttribute(1, "class", "sb-skeleton sb-skeleton--" + Variant.ToString().ToLower() + " " + (Animation ? "sb-skeleton--animated" : "") + " " + Class);
        builder.AddAttribute(2, "style", GetStyle());
        builder.AddAttribute(3, "aria-hidden", "true");
        builder.CloseElement();
    }

    /// <summary>
    /// Values are inserted verbatim, so they must carry their own units. Width "100%" and Height
    /// "1rem" give "width: 100%; height: 1rem", and no values give an empty style.
    /// </summary>
    private string GetStyle()
    {
        var styles = new List<string>();

        if (!string.IsNullOrEmpty(Width))
            styles.Add($"width: {Width}");

        if (!string.IsNullOrEmpty(Height))
            styles.Add($"height: {Height}");

        if (!string.IsNullOrEmpty(BorderRadius))
            styles.Add($"border-radius: {BorderRadius}");

        return string.Join("; ", styles);
    }
}
