/*
 * Renders one toast notification. It shows a severity icon, a content block with an optional title
 * and either a message or child content, and an optional close button. The component keeps no
 * visibility state of its own. The close button only raises OnClose, and the parent decides
 * whether to remove the toast. The close button's accessible name comes from the injected
 * localizer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Feedback;

public class SbToast : ComponentBase
{
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Message { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public SbToastSeverity Severity { get; set; }
    [Parameter] public bool ShowCloseButton { get; set; } = true;
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// The framework injects this before the first render. The close button reads its "Close" entry
    /// from it.
    /// </summary>
    [Inject] private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-toast sb-toast--" + Severity.ToString().ToLower() + " " + Class);
        builder.AddAttribute(2, "role", "alert");
        // Marks the toast as a live region, so screen readers announce it. Polite asks them to
        // wait until current speech ends.
        builder.AddAttribute(3, "aria-live", "polite");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "sb-toast__icon");
        builder.OpenComponent<SbIcon>(6);
        builder.AddAttribute(7, "Name", GetIconName());
        builder.AddAttribute(8, "Size", SbSize.Sm);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(9, "\n    ");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "sb-toast__content");
        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "sb-toast__title");
            builder.AddContent(14, Title);
            builder.CloseElement();
        }
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "sb-toast__message");
        // ChildContent, when given, replaces Message inside the same message div.
        if (ChildContent != null)
        {
            builder.AddContent(17, ChildContent);
        }
        else
        {
            builder.AddContent(18, Message);
        }
        builder.CloseElement();
        builder.CloseElement();

        if (ShowCloseButton)
        {
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "sb-toast__close");
            // Forwards straight to OnClose. Unlike SbBanner, there is no local hide, so without a
            // parent handler the button changes nothing on screen.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            // The label is looked up on each render rather than cached.
            builder.AddAttribute(23, "aria-label", L["Close"].Value);
            builder.OpenComponent<SbIcon>(24);
            builder.AddAttribute(25, "Name", "x");
            builder.AddAttribute(26, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string GetIconName()
    {
        // Uses the same mapping as SbBanner's icon selection. Any severity not listed falls back
        // to info.
        return Severity switch
        {
            SbToastSeverity.Success => "check",
            SbToastSeverity.Error => "x",
            SbToastSeverity.Warning => "warning",
            SbToastSeverity.Info => "info",
            _ => "info"
        };
    }
}
