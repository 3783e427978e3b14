using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ValdeRa.VelneNix.Icons;

namespace ValdeRa.VelneNix.Components.Common;

/// <summary>
/// Icon component for VelneNix.
/// </summary>
public class SbIcon : ComponentBase
{
    /// <summary>
    /// Icon name from <see cref="SufiIcons"/> catalog (e.g., "search", "dashboard", "settings").
    /// </summary>
    [Parameter]
    public string? Name { get; set; }

    /// <summary>
    /// Custom SVG content. If provided, overrides <see cref="Name"/>.
    /// </summary>
    [Parameter]
    public RenderFragment? CustomContent { get; set; }

    /// <summary>
    /// Icon size.
    /// </summary>
    [Parameter]
    public SbSize Size { get; set; } = SbSize.Md;

    /// <summary>
    /// Color variant.
    /// </summary>
    [Parameter]
    public SbColor? Color { get; set; }

    /// <summary>
    /// Accessible label. If omitted, icon is treated as decorative (aria-hidden="true").
    /// </summary>
    [Parameter]
    public string? AriaLabel { get; set; }

    /// <summary>
    /// Mirror the icon horizontally.
    /// </summary>
    [Parameter]
    public bool Mirror { get; set; }

    /// <summary>
    /// Additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Inline styles.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Classes are built in a fixed order: base, size, optional color, mirror, then the caller's
    /// Class. For example, Size Md with Mirror set gives "sb-icon sb-icon--md sb-icon--mirror".
    /// </summary>
    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-icon" };
            classes.Add($"sb-icon--{Size.ToString().ToLowerInvariant()}");

            if (Color.HasValue)
                classes.Add($"sb-icon--{Color.Value.ToString().ToLowerInvariant()}");
            if (Mirror)
                classes.Add("sb-icon--mirror");
            // A blank or whitespace-only Class is dropped so it adds no empty entry.
            if (!string.IsNullOrWhiteSpace(Class))
                classes.Add(Class);

            return string.Join(" ", classes);
        }
    }

    private string GetIconSvg()
    {
        return SufiIcons.GetSvg(Name);
    }

    /// <summary>
    /// CustomContent takes priority over Name. With neither set, nothing is rendered at all.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null or empty AriaLabel makes the icon decorative: aria-hidden is "true" and no role
        // is set. A label gives role "img" instead. Attributes with a null value are left out of
        // the markup.
        var isDecorative = string.IsNullOrEmpty(AriaLabel);

        if (CustomContent != null)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", CssClass);
            builder.AddAttribute(2, "style", Style);
            builder.AddAttribute(3, "aria-hidden", isDecorative ? "true" : null);
            builder.AddAttribute(4, "aria-label", AriaLabel);
            builder.AddAttribute(5, "role", isDecorative ? null : "img");
            // These are added after the built-in attributes, so a matching key here replaces them,
            // since the last attribute wins.
            builder.AddMultipleAttributes(6, AdditionalAttributes);
            builder.AddContent(7, CustomContent);
            builder.CloseElement();
            return;
        }

        if (!string.IsNullOrEmpty(Name))
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", CssClass);
            builder.AddAttribute(10, "style", Style);
            builder.AddAttribute(11, "aria-hidden", isDecorative ? "true" : null);
            builder.AddAttribute(12, "aria-label", AriaLabel);
            builder.AddAttribute(13, "role", isDecorative ? null : "img");
            builder.AddMultipleAttributes(14, AdditionalAttributes);
            // The string from SufiIcons is written as raw markup, without HTML encoding.
            builder.AddContent(15, new MarkupString(GetIconSvg()));
            builder.CloseElement();
        }
    }
}
