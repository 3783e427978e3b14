/*
 * Renders one numeric figure with an optional prefix, suffix, label, progress bar and extra
 * content, and emits each part only when its parameter is set. Value is formatted with Format
 * under the current culture, so with the default "N0" the value 1234.5 shows as "1,235" in an
 * en-US culture. Size selects a modifier class, Color adds an inline text color on the number, and
 * ShowProgress together with Max draws a bar whose width is Value as a percentage of Max.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Data;

public class SbMetric : ComponentBase
{
    [Parameter] public double Value { get; set; }
    [Parameter] public double? Max { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? Prefix { get; set; }
    [Parameter] public string? Suffix { get; set; }
    [Parameter] public SbMetricSize Size { get; set; } = SbMetricSize.Medium;
    [Parameter] public string? Color { get; set; }
    [Parameter] public string? Format { get; set; } = "N0";
    [Parameter] public bool ShowProgress { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Uses the current culture. A null Format gives the general format, and an invalid format
    /// string throws FormatException during rendering.
    /// </summary>
    private string FormattedValue => Value.ToString(Format);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The enum name is lowercased into a modifier, so Medium becomes "sb-metric--medium".
        builder.AddAttribute(1, "class", "sb-metric sb-metric--" + Size.ToString().ToLower() + " " + Class);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sb-metric__value");
        if (!string.IsNullOrEmpty(Prefix))
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "sb-metric__prefix");
            builder.AddContent(6, Prefix);
            builder.CloseElement();
        }
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "sb-metric__number");
        builder.AddAttribute(9, "style", GetColorStyle());
        builder.AddContent(10, FormattedValue);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(Suffix))
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "sb-metric__suffix");
            builder.AddContent(13, Suffix);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "sb-metric__label");
            builder.AddContent(16, Label);
            builder.CloseElement();
        }

        // The bar needs both ShowProgress and a Max, and either one alone draws nothing.
        if (ShowProgress && Max.HasValue)
        {
            // For example, Value 45 and Max 60 give 75, so the width is "width: 75%". The value is
            // not clamped, so Value 90 with Max 60 gives 150%. A Max of 0 gives an empty bar.
            var percent = Max.Value == 0 ? 0 : Value / Max.Value * 100;
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "sb-metric__progress");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "sb-metric__progress-bar");
            // The invariant culture keeps a comma out of the CSS number. The "0" format rounds, so
            // 33.3 becomes "33".
            builder.AddAttribute(21, "style", $"width: {percent.ToString("0", System.Globalization.CultureInfo.InvariantCulture)}%");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (ChildContent != null)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "sb-metric__content");
            builder.AddContent(24, ChildContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Returning null lets Blazor leave the style attribute off entirely when no color is set.
    /// </summary>
    private string? GetColorStyle()
    {
        if (string.IsNullOrEmpty(Color)) return null;
        return $"color: {Color}";
    }
}
