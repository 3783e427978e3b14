/*
 * Renders a small inline status label: an optional dot, then either the caller's Label or a
 * default text derived from Status. Pulsing adds an optional modifier class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Feedback;

public class SbStatusPill : ComponentBase
{
    [Parameter] public SbStatusType Status { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public bool ShowDot { get; set; } = true;
    [Parameter] public bool Pulsing { get; set; }
    [Parameter] public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "sb-status-pill sb-status-pill--" + Status.ToString().ToLower() + " " + (Pulsing ? "sb-status-pill--pulsing" : "") + " " + Class);
        if (ShowDot)
        {
            // The dot has no dynamic parts, so it is added as a fixed markup string.
            builder.AddMarkupContent(2, "<span class=\"sb-status-pill__dot\"></span>");
        }
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "sb-status-pill__label");
        // A null or empty Label falls back to GetDefaultLabel, so a Warning status shows
        // "Pending".
        if (!string.IsNullOrEmpty(Label))
        {
            builder.AddContent(5, Label);
        }
        else
        {
            builder.AddContent(6, GetDefaultLabel());
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private string GetDefaultLabel()
    {
        // Any status not listed here reads as "Unknown".
        return Status switch
        {
            SbStatusType.Success => "Active",
            SbStatusType.Warning => "Pending",
            SbStatusType.Error => "Error",
            SbStatusType.Info => "Info",
            _ => "Unknown"
        };
    }
}
