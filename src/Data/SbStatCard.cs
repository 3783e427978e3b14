/*
 * Renders a statistic card as a Blazor component by building its render tree directly. It emits an
 * optional icon block, then a content block holding the label, the value wrapped in optional
 * prefix and suffix spans, an optional trend row and an optional description, and finally an
 * optional actions block. Each call site uses a fixed sequence number so the renderer can match
 * elements between renders even when conditional branches are skipped.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ValdeRa.VelneNix.Components.Common;

namespace ValdeRa.VelneNix.Components.Data;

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

    /// <summary>
    /// The trend row needs both this flag and a non-null Trend, so the flag can hide a supplied
    /// trend.
    /// </summary>
    [Parameter] public bool ShowTrend { get; set; } = true;
    [Parameter] public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null Class concatenates as empty, leaving just "sb-stat-card " on the root.
        builder.AddAttribute(1, "class", "sb-stat-card " + Class);

        // Icon
        if (Icon != null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "sb-stat-card__icon");
            builder.AddContent(4, Icon);
            builder.CloseElement();
        }

        // Content
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "sb-stat-card__content");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "sb-stat-card__label");
        builder.AddContent(9, Label);
        builder.CloseElement();

        // Literal whitespace between the label and value divs, emitted as raw markup.
        builder.AddMarkupContent(10, "\n        ");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "sb-stat-card__value");

        // Null and empty prefixes are treated alike and produce no span.
        if (!string.IsNullOrEmpty(Prefix))
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "sb-stat-card__prefix");
            builder.AddContent(15, Prefix);
            builder.CloseElement();
        }

        // Value is added as text, so the renderer encodes it rather than parsing it as HTML.
        builder.AddContent(16, Value);

        if (!string.IsNullOrEmpty(Suffix))
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "sb-stat-card__suffix");
            builder.AddContent(19, Suffix);
            builder.CloseElement();
        }

        builder.CloseElement();

        // Trend
        if (ShowTrend && Trend != null)
        {
            // Zero counts as positive, so a Trend of 0 shows an up arrow and the positive class.
            var isPositive = Trend >= 0;
            var trendClass = isPositive ? "sb-stat-card__trend--positive" : "sb-stat-card__trend--negative";

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "sb-stat-card__trend " + trendClass);

            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "sb-stat-card__trend-icon");
            builder.OpenComponent<SbIcon>(24);
            builder.AddComponentParameter(25, "Name", isPositive ? "arrow-up" : "arrow-down");
            builder.AddComponentParameter(26, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(27, "\n                ");

            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "sb-stat-card__trend-value");
            // The sign is carried by the arrow and class, so only the magnitude is shown. For
            // example, -12.34 becomes "12.3" and 5 becomes "5". The current culture sets the
            // decimal separator.
            builder.AddContent(30, Math.Abs(Trend.Value).ToString("0.#"));
            builder.AddContent(31, "%");
            builder.CloseElement();

            if (!string.IsNullOrEmpty(TrendLabel))
            {
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "sb-stat-card__trend-label");
                builder.AddContent(34, TrendLabel);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Description))
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "sb-stat-card__description");
            builder.AddContent(37, Description);
            builder.CloseElement();
        }

        // Closes the content div, so the actions block renders as its sibling inside the root.
        builder.CloseElement();

        // Actions
        if (Actions != null)
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "sb-stat-card__actions");
            builder.AddContent(40, Actions);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
