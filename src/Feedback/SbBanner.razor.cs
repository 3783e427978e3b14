/*
 * Renders an alert banner whose visibility is held in the private _isVisible flag, not in any
 * parameter. BuildRenderTree draws nothing while the flag is false. Otherwise it builds a header,
 * then a content area and optional actions. The header holds a severity icon from GetIconName, an
 * optional title and an optional close button. Clicking close runs Dismiss, which hides the banner
 * and then notifies the parent through OnDismiss. A parent holding a reference to the component
 * calls Show to bring the banner back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Feedback;

public class SbBanner : ComponentBase
{
    /// <summary>
    /// Starts true, and parameter updates never reset it. Once dismissed, the banner stays hidden
    /// through parent re-renders until Show runs.
    /// </summary>
    private bool _isVisible = true;

    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Message { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public SbBannerSeverity Severity { get; set; }
    [Parameter] public bool Dismissible { get; set; } = true;
    [Parameter] public RenderFragment? Actions { get; set; }
    [Parameter] public EventCallback OnDismiss { get; set; }
    [Parameter] public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_isVisible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        // The Severity name is lowercased into a modifier, so Warning gives "sb-banner--warning".
        // A null Class leaves a trailing space, which has no effect.
        builder.AddAttribute(1, "class", "sb-banner sb-banner--" + Severity.ToString().ToLower() + " " + Class);
        builder.AddAttribute(2, "role", "alert");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sb-banner__header");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "sb-banner__header-start");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "sb-banner__icon");
        builder.OpenComponent<ValdeRa.VelneNix.Components.Common.SbIcon>(9);
        builder.AddAttribute(10, "Name", GetIconName());
        builder.AddAttribute(11, "Size", SbSize.Sm);
        builder.CloseComponent();
        builder.CloseElement();
        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(12, "strong");
            builder.AddAttribute(13, "class", "sb-banner__title");
            builder.AddContent(14, Title);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (Dismissible)
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "sb-banner__close");
            // Binding with this as the receiver makes the component re-render after Dismiss
            // completes, and that render removes the banner from the DOM.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
            builder.AddAttribute(19, "aria-label", "Dismiss");
            builder.OpenComponent<ValdeRa.VelneNix.Components.Common.SbIcon>(20);
            builder.AddAttribute(21, "Name", "x");
            builder.AddAttribute(22, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(23, "\n        ");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "sb-banner__content");
        // ChildContent takes precedence. Message is shown only when no ChildContent is given.
        if (ChildContent != null)
        {
            builder.AddContent(26, ChildContent);
        }
        else
        {
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "sb-banner__message");
            builder.AddContent(29, Message);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (Actions != null)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "sb-banner__actions");
            builder.AddContent(32, Actions);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string GetIconName()
    {
        // Any severity not listed here falls back to the info icon.
        return Severity switch
        {
            SbBannerSeverity.Success => "check",
            SbBannerSeverity.Error => "x",
            SbBannerSeverity.Warning => "warning",
            SbBannerSeverity.Info => "info",
            _ => "info"
        };
    }

    private async Task Dismiss()
    {
        // The flag is cleared before awaiting the callback, so the banner is already marked hidden
        // while the parent's handler runs.
        _isVisible = false;
        await OnDismiss.InvokeAsync();
    }

    public void Show()
    {
        // Show is called from outside the render cycle, so StateHasChanged is needed to queue a
        // render. Without it, the banner stays hidden until something else re-renders it.
        _isVisible = true;
        StateHasChanged();
    }
}
