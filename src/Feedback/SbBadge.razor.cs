using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Feedback;

/// <summary>
/// Status/count badge component with VelneNix styling.
/// Supports numeric content, dot-only indicators, and color-coded severity levels.
/// </summary>
public class SbBadge : ComponentBase
{
    /// <summary>
    /// Content to display in the badge.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Numeric value to display. Renders as string representation.
    /// Used when no ChildContent is given.
    /// </summary>
    [Parameter] public int? Value { get; set; }

    /// <summary>
    /// Maximum value before wrapping to "{max}+". Default: 99.
    /// </summary>
    [Parameter] public int Max { get; set; } = 99;

    /// <summary>
    /// Dot-only variant (no digits).
    /// </summary>
    [Parameter] public bool Dot { get; set; }

    /// <summary>
    /// Badge color/severity. Default: Primary.
    /// </summary>
    [Parameter] public SbColor Color { get; set; } = SbColor.Primary;

    /// <summary>
    /// ARIA label for accessibility.
    /// </summary>
    [Parameter] public string? AriaLabel { get; set; }

    /// <summary>
    /// Additional CSS classes.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Inline styles.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Additional HTML attributes (data-*, aria-*, etc.).
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Computed display value with wrapping logic.
    /// </summary>
    private string DisplayValue
    {
        get
        {
            // Without a Value this is empty, so the badge renders as an empty span.
            if (!Value.HasValue)
                return string.Empty;

            // Example: with Max 99, a Value of 150 shows "99+" and 99 shows "99". Negative values
            // are shown as they are.
            return Value.Value > Max ? $"{Max}+" : Value.Value.ToString();
        }
    }

    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-badge" };

            // Color names map to modifier classes by lowercasing, e.g. Primary gives
            // "sb-badge--primary".
            classes.Add($"sb-badge--{Color.ToString().ToLowerInvariant()}");

            if (Dot)
                classes.Add("sb-badge--dot");

            if (!string.IsNullOrWhiteSpace(Class))
                classes.Add(Class);

            return string.Join(" ", classes);
        }
    }

    /// <summary>
    /// AdditionalAttributes come after class, style and aria-label, so a matching captured
    /// attribute overrides them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", Style);
        builder.AddAttribute(3, "aria-label", AriaLabel);
        builder.AddMultipleAttributes(4, AdditionalAttributes);

        // Dot mode renders no content at all, ignoring ChildContent and Value; ChildContent takes
        // precedence over Value.
        if (!Dot)
        {
            if (ChildContent != null)
                builder.AddContent(5, ChildContent);
            else
                builder.AddContent(6, DisplayValue);
        }

        builder.CloseElement();
    }
}
