/*
 * Draws a progress indicator, either as a linear bar of nested divs or as a circular SVG ring,
 * chosen by Type. Value is read as a percentage from 0 to 100. The linear bar sizes its inner div
 * through BarStyle. The ring draws a full track circle plus a second circle whose DashOffset hides
 * the unfinished part of its stroke. Both forms share CssClass and the ARIA progressbar
 * attributes. Indeterminate drops the reported value, the bar width and the label.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Feedback;

public class SbProgress : ComponentBase
{
    /// <summary>
    /// Equals 2π × 20, the circumference of the r="20" circles below. It serves as both the dash
    /// length and the full offset, so the whole stroke can be hidden.
    /// </summary>
    private const double Circumference = 125.66370614359172;

    [Parameter]
    public SbProgressType Type { get; set; }

    [Parameter]
    public double Value { get; set; }

    [Parameter]
    public bool Indeterminate { get; set; }

    [Parameter]
    public bool ShowLabel { get; set; }

    [Parameter]
    public SbColor Color { get; set; } = SbColor.Primary;

    [Parameter]
    public SbSize Size { get; set; } = SbSize.Md;

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Type == SbProgressType.Linear)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssClass);
            builder.AddAttribute(2, "style", Style);
            builder.AddAttribute(3, "role", "progressbar");
            // A null value makes Blazor drop the attribute, so an indeterminate bar reports no
            // current value.
            builder.AddAttribute(4, "aria-valuenow", Indeterminate ? null : (object)Value);
            builder.AddAttribute(5, "aria-valuemin", "0");
            builder.AddAttribute(6, "aria-valuemax", "100");
            builder.AddMultipleAttributes(7, AdditionalAttributes);
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "sb-progress__track");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "sb-progress__bar");
            builder.AddAttribute(12, "style", BarStyle);
            builder.CloseElement();
            builder.CloseElement();
            if (ShowLabel && !Indeterminate)
            {
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "sb-progress__label");
                builder.AddContent(15, Value);
                builder.AddContent(16, "%");
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        builder.OpenElement(17, "svg");
        builder.AddAttribute(18, "class", CssClass);
        builder.AddAttribute(19, "style", Style);
        builder.AddAttribute(20, "viewBox", "0 0 48 48");
        builder.AddAttribute(21, "role", "progressbar");
        builder.AddAttribute(22, "aria-valuenow", Indeterminate ? null : (object)Value);
        builder.AddAttribute(23, "aria-valuemin", "0");
        builder.AddAttribute(24, "aria-valuemax", "100");
        builder.AddMultipleAttributes(25, AdditionalAttributes);

        builder.OpenElement(26, "circle");
        builder.AddAttribute(27, "class", "sb-progress__track-circle");
        builder.AddAttribute(28, "cx", "24");
        builder.AddAttribute(29, "cy", "24");
        builder.AddAttribute(30, "r", "20");
        builder.AddAttribute(31, "fill", "none");
        builder.AddAttribute(32, "stroke-width", StrokeWidth);
        builder.CloseElement();

        builder.AddMarkupContent(33, "\n        ");
        builder.OpenElement(34, "circle");
        builder.AddAttribute(35, "class", "sb-progress__bar-circle");
        builder.AddAttribute(36, "cx", "24");
        builder.AddAttribute(37, "cy", "24");
        builder.AddAttribute(38, "r", "20");
        builder.AddAttribute(39, "fill", "none");
        builder.AddAttribute(40, "stroke-width", StrokeWidth);
        // A single dash spans the whole circle, and shifting it by DashOffset leaves only the
        // filled fraction visible.
        builder.AddAttribute(41, "stroke-dasharray", Circumference.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(42, "stroke-dashoffset", DashOffset.ToString(CultureInfo.InvariantCulture));
        // Rotating by −90° about the centre moves the start of the stroke from the right-hand
        // point of the circle to the top.
        builder.AddAttribute(43, "transform", "rotate(-90 24 24)");
        builder.CloseElement();

        if (ShowLabel && !Indeterminate)
        {
            // The label is emitted as a raw MarkupString text node inside the svg. It is centred
            // on the ring through x, y, text-anchor and dominant-baseline.
            builder.AddContent(44, new MarkupString($"<text x=\"24\" y=\"24\" class=\"sb-progress__label-text\" text-anchor=\"middle\" dominant-baseline=\"central\">{Value}%</text>"));
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Example: Value 25 gives 125.66 − 0.25 × 125.66 ≈ 94.25, which hides three quarters of the
    /// dash so a quarter of the ring shows. Value 0 hides the whole dash and Value 100 hides none
    /// of it.
    /// </summary>
    private double DashOffset => Circumference - (Value / 100) * Circumference;

    /// <summary>
    /// Larger sizes get thicker strokes. Any other size falls back to the medium width of 4.
    /// </summary>
    private int StrokeWidth => Size switch
    {
        SbSize.Sm => 3,
        SbSize.Md => 4,
        SbSize.Lg => 5,
        _ => 4
    };

    /// <summary>
    /// Clamped to 0–100 and formatted invariantly, so the decimal point in the CSS is always a dot.
    /// Value 42.5 gives "width: 42.5%" and 130 gives "width: 100%". An indeterminate bar gets an
    /// empty style, which leaves its width to the stylesheet.
    /// </summary>
    private string BarStyle => Indeterminate ? "" : FormattableString.Invariant($"width: {Math.Clamp(Value, 0d, 100d)}%");

    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-progress" };
            // Always carries the type, size and color modifiers, unlike SbChip, which omits the
            // default color.
            classes.Add($"sb-progress--{Type.ToString().ToLowerInvariant()}");
            classes.Add($"sb-progress--{Size.ToString().ToLowerInvariant()}");
            classes.Add($"sb-progress--{Color.ToString().ToLowerInvariant()}");
            if (Indeterminate)
            {
                classes.Add("sb-progress--indeterminate");
            }
            if (!string.IsNullOrWhiteSpace(Class))
            {
                classes.Add(Class);
            }
            return string.Join(" ", classes);
        }
    }
}
