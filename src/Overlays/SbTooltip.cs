/*
 * Wraps its child content in a span that shows a tooltip on mouse enter or focus and hides it on
 * mouse leave or focus loss, each after an optional delay in milliseconds. Delays use one-shot
 * System.Timers timers, whose Elapsed handlers run off the render thread and so update _isVisible
 * through InvokeAsync. Show and Hide each stop the other's pending timer, so the latest intent
 * wins. Dispose releases both timers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.VelneNix.Components.Common;
using System.Timers;
using TimersTimer = System.Timers.Timer; // Alias to avoid ambiguity

namespace ValdeRa.VelneNix.Components.Overlays;

public class SbTooltip : ComponentBase, IDisposable {
    [Parameter]
    public RenderFragment ChildContent { get; set; } = default!;

    [Parameter]
    public string Text { get; set; } = string.Empty;

    [Parameter]
    public RenderFragment? Content { get; set; }

    [Parameter]
    public SbPlacement Placement { get; set; } = SbPlacement.Top;

    [Parameter]
    public int Delay { get; set; } = 200;

    [Parameter]
    public int HideDelay { get; set; } = 0;

    [Parameter]
    public string? MaxWidth { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private bool _isVisible;
    /// <summary>
    /// A per-instance GUID keeps each tooltip element's id unique on the page.
    /// </summary>
    private readonly string _tooltipId = $"sb-tooltip-{Guid.NewGuid():N}";
    private TimersTimer? _showTimer;
    private TimersTimer? _hideTimer;

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "sb-tooltip-wrapper");
        builder.AddAttribute(2, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, Show));
        builder.AddAttribute(3, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, Hide));
        // focusin and focusout bubble, so focus on the wrapped element shows the tooltip.
        builder.AddAttribute(4, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, Show));
        builder.AddAttribute(5, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, Hide));
        builder.AddMultipleAttributes(6, AdditionalAttributes);
        builder.AddContent(7, ChildContent);
        if (_isVisible) {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", TooltipCssClass);
            builder.AddAttribute(10, "role", "tooltip");
            builder.AddAttribute(11, "id", _tooltipId);
            // MaxWidth is inserted as given, so "20rem" gives "max-width: 20rem"; when it is null
            // or empty, the style attribute is left out.
            builder.AddAttribute(11, "style", string.IsNullOrEmpty(MaxWidth) ? null : $"max-width: {MaxWidth}");
            builder.AddAttribute(12, "aria-hidden", !_isVisible);
            // Rich Content takes precedence over Text and also adds the rich modifier class.
            if (Content is not null) {
                builder.AddContent(13, Content);
            } else {
                builder.AddContent(14, Text);
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private string TooltipCssClass {
        get {
            var classes = new List<string> { "sb-tooltip" };

            classes.Add("sb-tooltip--" + Placement.ToCssClass());
            if (Content is not null) classes.Add("sb-tooltip--rich");

            return string.Join(" ", classes);
        }
    }

    private void Show() {
        // Stopping a pending hide keeps the tooltip open when the pointer leaves and re-enters
        // quickly.
        _hideTimer?.Stop();

        if (Delay > 0) {
            // Each call makes a new timer and replaces the reference, so an earlier show timer is
            // disposed first and cannot fire.
            _showTimer?.Dispose();
            _showTimer = new TimersTimer(Delay);
            _showTimer.Elapsed += (_, _) => {
                // Elapsed runs on a thread-pool thread, so the state change and the render are
                // marshalled back through InvokeAsync.
                _ = InvokeAsync(() => {
                    _isVisible = true;
                    StateHasChanged();
                });
                _showTimer?.Dispose();
            };
            // With AutoReset false the timer fires once. With Delay 200, entering and leaving
            // within 200 ms stops it in Hide before it fires, so the tooltip never appears.
            _showTimer.AutoReset = false;
            _showTimer.Start();
        } else {
            // With no delay the flag is set directly, and the render follows from the event
            // callback that called Show.
            _isVisible = true;
        }
    }

    private void Hide() {
        _showTimer?.Stop();

        // HideDelay defaults to 0, so by default the tooltip hides at once on leave or focus loss.
        if (HideDelay > 0) {
            _hideTimer?.Dispose();
            _hideTimer = new TimersTimer(HideDelay);
            _hideTimer.Elapsed += (_, _) => {
                _ = InvokeAsync(() => {
                    _isVisible = false;
                    StateHasChanged();
                });
                _hideTimer?.Dispose();
            };
            _hideTimer.AutoReset = false;
            _hideTimer.Start();
        } else {
            _isVisible = false;
        }
    }

    /// <summary>
    /// Disposing both timers stops any pending show or hide.
    /// </summary>
    public void Dispose() {
        _showTimer?.Dispose();
        _hideTimer?.Dispose();
    }
}
