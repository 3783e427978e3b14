using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValdeRa.VelneNix.Components.Overlays;

/// <summary>
/// A positioned floating panel anchored to a trigger element. Supports click-away,
/// viewport constraining, and automatic flip when room is limited.
/// </summary>
public class SbPopover : ComponentBase, IDisposable
{
    /// <summary>
    /// Injected JS runtime for popover positioning and click-away interop.
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    private ElementReference _anchorRef;
    private ElementReference _popoverRef;
    private DotNetObjectReference<SbPopover>? _dotNetRef;
    private bool _flipUp;
    private int _constrainShiftX;
    private int _constrainShiftY;

    /// <summary>
    /// Controls whether the popover is visible.
    /// </summary>
    [Parameter]
    public bool Open { get; set; }

    /// <summary>
    /// Callback invoked when the popover requests to close.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>
    /// Placement relative to the anchor.
    /// </summary>
    [Parameter]
    public SbPlacement Placement { get; set; } = SbPlacement.Bottom;

    /// <summary>
    /// Gap in pixels between anchor and popover.
    /// </summary>
    [Parameter]
    public int Offset { get; set; } = 8;

    /// <summary>
    /// The trigger content/element used to anchor the popover.
    /// </summary>
    [Parameter]
    public RenderFragment? AnchorContent { get; set; }

    /// <summary>
    /// The popover content.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Whether to constrain the popover to the viewport (shift to stay visible).
    /// </summary>
    [Parameter]
    public bool ConstrainToViewport { get; set; } = true;

    /// <summary>
    /// Whether to automatically flip to opposite side when insufficient room.
    /// </summary>
    [Parameter]
    public bool FlipBehavior { get; set; } = true;

    /// <summary>
    /// Preferred minimum height in pixels for flip detection. Popover flips
    /// if this much room isn't available. Default: 300.
    /// </summary>
    [Parameter]
    public int FlipPreferredHeight { get; set; } = 300;

    /// <summary>
    /// Whether clicking outside closes the popover.
    /// </summary>
    [Parameter]
    public bool CloseOnClickAway { get; set; } = true;

    /// <summary>
    /// Whether pressing Escape closes the popover.
    /// </summary>
    [Parameter]
    public bool CloseOnEscape { get; set; } = true;

    /// <summary>
    /// Additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Additional inline styles.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Captures any additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private SbPlacement EffectivePlacement
    {
        get
        {
            if (!_flipUp)
            {
                return Placement;
            }

            // Only bottom and top placements have a mirrored form; start and end placements are
            // returned unchanged even when flipped.
            return Placement switch
            {
                SbPlacement.Bottom => SbPlacement.Top,
                SbPlacement.BottomStart => SbPlacement.TopStart,
                SbPlacement.BottomEnd => SbPlacement.TopEnd,
                SbPlacement.Top => SbPlacement.Bottom,
                SbPlacement.TopStart => SbPlacement.BottomStart,
                SbPlacement.TopEnd => SbPlacement.BottomEnd,
                _ => Placement
            };
        }
    }

    private string PopoverCssClass
    {
        get
        {
            var classes = new List<string> { "sb-popover" };
            classes.Add($"sb-popover--{EffectivePlacement.ToCssClass()}");

            if (!string.IsNullOrWhiteSpace(Class))
            {
                classes.Add(Class);
            }

            return string.Join(" ", classes);
        }
    }

    private string PopoverStyle
    {
        get
        {
            var styles = new List<string>();
            // Shifts are passed as CSS variables in pixels, for example a shift of -24 gives
            // "--sb-popover-shift-x: -24px".
            styles.Add($"--sb-popover-shift-x: {_constrainShiftX}px");
            styles.Add($"--sb-popover-shift-y: {_constrainShiftY}px");

            if (!string.IsNullOrWhiteSpace(Style))
            {
                styles.Add(Style);
            }

            return string.Join("; ", styles);
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-popover-anchor");
        builder.AddAttribute(1, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddElementReferenceCapture(2, value => _anchorRef = value);
        builder.AddContent(3, AnchorContent);

        if (Open)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", PopoverCssClass);
            builder.AddAttribute(6, "style", PopoverStyle);
            builder.AddEventStopPropagationAttribute(7, "onclick", true);
            builder.AddMultipleAttributes(8, AdditionalAttributes);
            builder.AddElementReferenceCapture(9, value => _popoverRef = value);
            builder.AddContent(10, ChildContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _dotNetRef = DotNetObjectReference.Create(this);
        }

        if (Open)
        {
            // The previous values are kept so a re-render is requested only when measurement
            // changed something.
            var previousFlipUp = _flipUp;
            var previousShiftX = _constrainShiftX;
            var previousShiftY = _constrainShiftY;

            // Flipping is measured only for bottom placements, so a top placement never flips
            // down, and _flipUp is cleared otherwise.
            if (FlipBehavior && IsBottomPlacement(Placement))
            {
                _flipUp = await JSRuntime.InvokeAsync<bool>(
                    "VelneNix.select.shouldFlipUp",
                    _anchorRef,
                    FlipPreferredHeight);
            }
            else
            {
                _flipUp = false;
            }

            if (ConstrainToViewport)
            {
                try
                {
                    // Measurement uses the popover as rendered with the previous shift and
                    // placement, so a flip changes position only after the following render.
                    var result = await JSRuntime.InvokeAsync<PopoverConstraintResult>(
                        "VelneNix.popover.constrainToViewport",
                        _anchorRef,
                        _popoverRef,
                        Offset);
                    // A null result from JS counts as no shift, so the popover stays at its placed
                    // position.
                    _constrainShiftX = result?.ShiftX ?? 0;
                    _constrainShiftY = result?.ShiftY ?? 0;
                }
                catch
                {
                    // Constrain is best-effort.
                    _constrainShiftX = 0;
                    _constrainShiftY = 0;
                }
            }
            else
            {
                _constrainShiftX = 0;
                _constrainShiftY = 0;
            }

            if (CloseOnClickAway)
            {
                // Registration runs on every open render, so the JS side sees the same anchor
                // registered repeatedly.
                await JSRuntime.InvokeVoidAsync(
                    "VelneNix.clickAway.register",
                    _anchorRef,
                    _dotNetRef,
                    nameof(OnClickAway));
            }

            // StateHasChanged is only called on a real change; calling it every time would render,
            // measure and render again without end.
            if (_flipUp != previousFlipUp || _constrainShiftX != previousShiftX || _constrainShiftY != previousShiftY)
            {
                StateHasChanged();
            }
        }
        else
        {
            // Closing resets flip and shift so the next opening starts from the preferred
            // placement before being measured again.
            _flipUp = false;
            _constrainShiftX = 0;
            _constrainShiftY = 0;
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        }
    }

    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        if (args.Key == "Escape" && CloseOnEscape && Open)
        {
            await OpenChanged.InvokeAsync(false);
        }
    }

    private static bool IsBottomPlacement(SbPlacement placement) =>
        placement is SbPlacement.Bottom or SbPlacement.BottomStart or SbPlacement.BottomEnd;

    /// <summary>
    /// Called from JS when a click lands outside the popover. Closes the popover.
    /// </summary>
    [JSInvokable]
    public async Task OnClickAway()
    {
        // Open is checked too, since a late callback after closing should not request another
        // close.
        if (CloseOnClickAway && Open)
        {
            await OpenChanged.InvokeAsync(false);
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // A click-away registration still in place goes with the component.
        if (_dotNetRef != null) _ = JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        _dotNetRef?.Dispose();
    }
}
