/*
 * Splits its area into two panels separated by a draggable divider, sizing them as percentages
 * along the chosen orientation. _splitPosition holds the first panel's share and is reset from
 * SplitPosition whenever parameters are set. Mouse-down on the divider starts script-driven
 * dragging. The script calls UpdatePosition with new percentages and EndDrag on release, through a
 * shared .NET reference that Dispose releases.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValdeRa.VelneNix.Components.Builder;

public partial class SbSplitPane : ComponentBase, IDisposable
{
    private ElementReference _containerRef;
    private DotNetObjectReference<SbSplitPane>? _dotNetRef;
    private bool _isDragging;
    /// <summary>
    /// The first panel's percentage of the container; the second panel gets the rest.
    /// </summary>
    private double _splitPosition;

    #region Parameters

    [Parameter]
    public RenderFragment? FirstPane { get; set; }

    [Parameter]
    public RenderFragment? SecondPane { get; set; }

    [Parameter]
    public double SplitPosition { get; set; } = 50;

    [Parameter]
    public SbSplitOrientation Orientation { get; set; } = SbSplitOrientation.Horizontal;

    [Parameter]
    public EventCallback<double> SplitPositionChanged { get; set; }

    [Parameter]
    public double MinFirstPane { get; set; } = 10;

    [Parameter]
    public double MinSecondPane { get; set; } = 10;

    [Parameter]
    public bool Collapsible { get; set; } = false;

    [Parameter]
    public string? Class { get; set; }

    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The lowercased orientation picks the modifier class; for example, Horizontal gives
        // "sb-split-pane--horizontal".
        builder.AddAttribute(1, "class", "sb-split-pane sb-split-pane--" + Orientation.ToString().ToLower() + " " + Class);
        builder.AddElementReferenceCapture(2, reference => _containerRef = reference);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sb-split-pane__panel sb-split-pane__panel--first");
        builder.AddAttribute(5, "style", GetPanelStyle(isFirst: true));
        builder.AddContent(6, FirstPane);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n    \n    ");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "sb-split-pane__divider " + (_isDragging ? "sb-split-pane__divider--dragging" : ""));
        builder.AddAttribute(10, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, StartDrag));
        builder.AddMarkupContent(11, "<div class=\"sb-split-pane__divider-handle\"></div>");
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n    \n    ");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "sb-split-pane__panel sb-split-pane__panel--second");
        builder.AddAttribute(15, "style", GetPanelStyle(isFirst: false));
        builder.AddContent(16, SecondPane);
        builder.CloseElement();
        builder.CloseElement();
    }
    protected override void OnInitialized()
    {
        _splitPosition = SplitPosition;
    }

    /// <summary>
    /// Runs on every parameter update. A parent that does not store SplitPositionChanged back into
    /// SplitPosition therefore sees the divider return to SplitPosition the next time it passes
    /// parameters.
    /// </summary>
    protected override void OnParametersSet()
    {
        _splitPosition = SplitPosition;
    }

    /// <summary>
    /// Each panel subtracts 4px for the divider. With _splitPosition 30 and Horizontal, the first
    /// panel gets "width: calc(30% - 4px)" and the second "width: calc(70% - 4px)".
    /// </summary>
    private string GetPanelStyle(bool isFirst)
    {
        var position = isFirst ? _splitPosition : 100 - _splitPosition;
        // Any orientation other than Horizontal sizes the panels by height.
        var dimension = Orientation == SbSplitOrientation.Horizontal ? "width" : "height";
        return FormattableString.Invariant($"{dimension}: calc({position}% - 4px)");
    }

    private async Task StartDrag(MouseEventArgs e)
    {
        _isDragging = true;
        // Script holds this reference to call UpdatePosition and EndDrag while the mouse moves;
        // one serves every drag.
        _dotNetRef ??= DotNetObjectReference.Create(this);
        // The container element is passed so the script can measure against it, and the
        // orientation is sent lowercased.
        await JSRuntime.InvokeVoidAsync("VelneNix.splitPane.startDrag", 
            _containerRef, _dotNetRef, Orientation.ToString().ToLower());
    }

    [JSInvokable]
    public async Task UpdatePosition(double position)
    {
        // Clamped to [MinFirstPane, 100 - MinSecondPane]. Example: with both minimums 10, 95
        // becomes 90 and 3 becomes 10. With Collapsible, a drag past a minimum collapses that
        // pane instead: 3 becomes 0 and 95 becomes 100.
        _splitPosition = Collapsible && position < MinFirstPane ? 0
            : Collapsible && position > 100 - MinSecondPane ? 100
            : Math.Max(MinFirstPane, Math.Min(100 - MinSecondPane, position));
        // The parent is told the clamped or collapsed value, not the raw position from script.
        await SplitPositionChanged.InvokeAsync(_splitPosition);
        // This is called from script, so the re-render goes through InvokeAsync onto the
        // renderer's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void EndDrag()
    {
        // The divider's dragging class goes away at the next render.
        _isDragging = false;
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        _dotNetRef?.Dispose();
    }
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
}
