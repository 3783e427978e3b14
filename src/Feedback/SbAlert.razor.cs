using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Feedback;

/// <summary>
/// Alert banner component with VelneNix styling.
/// Supports success, info, warning, and danger severities with optional dismiss functionality.
/// </summary>
public class SbAlert : ComponentBase
{
    /// <summary>
    /// Alert severity/color.
    /// </summary>
    [Parameter] public SbAlertSeverity Severity { get; set; }

    /// <summary>
    /// Optional title text.
    /// </summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>
    /// Shows dismiss button (×).
    /// </summary>
    [Parameter] public bool Dismissible { get; set; }

    /// <summary>
    /// Compact density variant.
    /// </summary>
    [Parameter] public bool Dense { get; set; }

    /// <summary>
    /// Callback invoked when dismiss button is clicked.
    /// </summary>
    [Parameter] public EventCallback OnDismiss { get; set; }

    /// <summary>
    /// Alert content.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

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
    /// Role for accessibility. "alert" for danger, otherwise "status".
    /// </summary>
    private string Role => Severity == SbAlertSeverity.Danger ? "alert" : "status";

    /// <summary>
    /// Severity names map to modifier classes by lowercasing, e.g. Danger gives "sb-alert--danger";
    /// renaming an enum member changes the CSS class.
    /// </summary>
    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-alert" };

            classes.Add($"sb-alert--{Severity.ToString().ToLowerInvariant()}");

            if (Dense)
                classes.Add("sb-alert--dense");

            if (!string.IsNullOrWhiteSpace(Class))
                classes.Add(Class);

            return string.Join(" ", classes);
        }
    }

    /// <summary>
    /// AdditionalAttributes are added after class, style and role, so a matching captured attribute
    /// overrides them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", Style);
        builder.AddAttribute(3, "role", Role);
        builder.AddMultipleAttributes(4, AdditionalAttributes);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "sb-alert__icon");
        builder.AddContent(7, GetSeverityIcon());
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "sb-alert__content");
        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "sb-alert__title");
            builder.AddContent(13, Title);
            builder.CloseElement();
        }
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "sb-alert__message");
        builder.AddContent(16, ChildContent);
        builder.CloseElement();
        builder.CloseElement();

        if (Dismissible)
        {
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "sb-alert__dismiss");
            builder.AddAttribute(20, "aria-label", "Dismiss");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDismiss));
            builder.AddContent(22, "×");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string GetSeverityIcon()
    {
        // Values outside the named ones fall back to the info icon.
        return Severity switch
        {
            SbAlertSeverity.Success => "✓",
            SbAlertSeverity.Warning => "⚠",
            SbAlertSeverity.Danger => "✕",
            SbAlertSeverity.Info => "ℹ",
            _ => "ℹ"
        };
    }

    /// <summary>
    /// The alert does not hide itself; the parent must remove it in OnDismiss.
    /// </summary>
    private async Task HandleDismiss()
    {
        await OnDismiss.InvokeAsync();
    }
}
