using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ValdeRa.VelneNix.Components.Common;

namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Icon, trend, description and actions render only when supplied; label and value always render.
/// </summary>
public class SbStatCard : ComponentBase
{
    [Parameter] public string Label { get; set; } = "";
    [Parameter] public string Value { get; set; } = "";
    [Parameter] public string? Prefix { get; set; }
    [Parameter] public string? Suffix { get; set; }
    [Parameter] public RenderFragment? Icon { get; set; }
    [Parameter] public double? Trend { get; set; }
    [Parameter] public string? TrendLabel { get; set; }
    [Parameter] public string? Description { get; set; }
    [Parameter] public RenderFragment? Actions { get; set; }

    [Parameter] public bool ShowTrend { get; set; } = true;
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per source position and must stay constant across renders so the
    /// diff can match frames; conditional blocks keep their own numbers whether or not they render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // A null Class concatenates as empty, leaving a trailing space in the class attribute.
        __builder.AddAttribute(1, "class", "sb-stat-card " + Class);

        // Icon
        if (Icon != null)
        {
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "sb-stat-card__icon");
            __builder.AddContent(4, Icon);
            __builder.CloseElement();
        }

        // Content
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "sb-stat-card__content");

        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "sb-stat-card__label");
        __builder.AddContent(9, Label);
        __builder.CloseElement();

        __builder.AddMarkupContent(10, "\n        ");

        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "sb-stat-card__value");

        // Empty and null prefixes are both skipped, so no empty span is emitted; the same rule
        // applies to suffix, trend label and description.
        if (!string.IsNullOrEmpty(Prefix))
        {
            __builder.OpenElement(13, "span");
            __builder.AddAttribute(14, "class", "sb-stat-card__prefix");
            __builder.AddContent(15, Prefix);
            __builder.CloseElement();
        }

        // Value is always written, even when empty, so the value row keeps its element.
        __builder.AddContent(16, Value);

        if (!string.IsNullOrEmpty(Suffix))
        {
            __builder.OpenElement(17, "span");
            __builder.AddAttribute(18, "class", "sb-stat-card__suffix");
            __builder.AddContent(19, Suffix);
            __builder.CloseElement();
        }

        __builder.CloseElement();

        // Trend
        if (ShowTrend && Trend != null)
        {
            // Zero counts as positive, so a trend of 0 gets the up arrow and the positive class.
            var isPositive = Trend >= 0;
            var trendClass = isPositive ? "sb-stat-card__trend--positive" : "sb-stat-card__trend--negative";

            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "sb-stat-card__trend " + trendClass);

            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "class", "sb-stat-card__trend-icon");
            __builder.OpenComponent<SbIcon>(24);
            __builder.AddComponentParameter(25, "Name", isPositive ? "arrow-up" : "arrow-down");
            __builder.AddComponentParameter(26, "Size", SbSize.Sm);
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.AddMarkupContent(27, "\n                ");

            __builder.OpenElement(28, "span");
            __builder.AddAttribute(29, "class", "sb-stat-card__trend-value");
            // Trend is shown as a magnitude because the arrow already carries the sign; "0.#"
            // keeps at most one decimal, so 12.34 shows as "12.3%" and -5 as "5%".
            __builder.AddContent(30, Math.Abs(Trend.Value).ToString("0.#"));
            __builder.AddContent(31, "%");
            __builder.CloseElement();

            if (!string.IsNullOrEmpty(TrendLabel))
            {
                __builder.OpenElement(32, "span");
                __builder.AddAttribute(33, "class", "sb-stat-card__trend-label");
                __builder.AddContent(34, TrendLabel);
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Description))
        {
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "sb-stat-card__description");
            __builder.AddContent(37, Description);
            __builder.CloseElement();
        }

        __builder.CloseElement();

        // Actions
        if (Actions != null)
        {
            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, "class", "sb-stat-card__actions");
            __builder.AddContent(40, Actions);
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
