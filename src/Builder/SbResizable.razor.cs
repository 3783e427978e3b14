/*
 * Wraps child content in a box whose width and height can be dragged from edge and corner handles,
 * with script tracking the pointer between mouse-down and release. StartResize takes a snapshot of
 * the pointer position and the size, then hands a .NET reference to the script. The script calls
 * OnResizeMove on each move and StopResize at the end. OnResizeMove works out Width and/or Height
 * from that snapshot, clamps them, and reports them through WidthChanged and HeightChanged so a
 * parent can bind them. _isResizing gates both callbacks, and Dispose releases the shared
 * reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValdeRa.VelneNix.Components.Builder;

public partial class SbResizable : ComponentBase, IDisposable
{
    private ElementReference _containerRef;
    /// <summary>
    /// True from mouse-down until StopResize; moves reported outside that window are ignored.
    /// </summary>
    private bool _isResizing;
    private SbResizeDirection _resizeDirection;
    /// <summary>
    /// Pointer and size snapshot taken at mouse-down. Every move works out the size from these
    /// starting values rather than adding to the previous result.
    /// </summary>
    private double _startX, _startY;
    private double _startWidth, _startHeight;
    /// <summary>
    /// Created on the first resize and reused for later ones.
    /// </summary>
    private DotNetObjectReference<SbResizable>? _dotNetRef;
    
    #region Parameters

    [Parameter]
    public RenderFragment ChildContent { get; set; } = default!;

    /// <summary>
    /// A zero or negative value leaves the width to CSS, since GetStyle then writes no width.
    /// </summary>
    [Parameter]
    public double Width { get; set; }

    [Parameter]
    public EventCallback<double> WidthChanged { get; set; }

    [Parameter]
    public double Height { get; set; }

    [Parameter]
    public EventCallback<double> HeightChanged { get; set; }

    [Parameter]
    public double MinWidth { get; set; } = 50;

    [Parameter]
    public double MinHeight { get; set; } = 50;

    /// <summary>
    /// Null means there is no upper bound.
    /// </summary>
    [Parameter]
    public double? MaxWidth { get; set; }

    [Parameter]
    public double? MaxHeight { get; set; }

    /// <summary>
    /// With the defaults, only the right and bottom edges and the bottom-right corner get handles.
    /// </summary>
    [Parameter]
    public bool EnableTop { get; set; } = false;

    [Parameter]
    public bool EnableRight { get; set; } = true;

    [Parameter]
    public bool EnableBottom { get; set; } = true;

    [Parameter]
    public bool EnableLeft { get; set; } = false;

    [Parameter]
    public EventCallback OnResizeStart { get; set; }

    [Parameter]
    public EventCallback OnResizeEnd { get; set; }

    [Parameter]
    public string? Class { get; set; }

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The class strings are joined with spaces; a null Class just leaves a trailing space.
        builder.AddAttribute(1, "class", "sb-resizable " + (_isResizing ? "sb-resizable--resizing" : "") + " " + Class);
        builder.AddAttribute(2, "style", GetStyle());
        builder.AddElementReferenceCapture(3, reference => _containerRef = reference);
        builder.AddContent(4, ChildContent);
        if (EnableTop)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "sb-resizable__handle sb-resizable__handle--top");
            builder.AddAttribute(7, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e => StartResize(e, SbResizeDirection.Top)));
            builder.CloseElement();
        }
        if (EnableRight)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "sb-resizable__handle sb-resizable__handle--right");
            builder.AddAttribute(10, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e => StartResize(e, SbResizeDirection.Right)));
            builder.CloseElement();
        }
        if (EnableBottom)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "sb-resizable__handle sb-resizable__handle--bottom");
            builder.AddAttribute(13, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e => StartResize(e, SbResizeDirection.Bottom)));
            builder.CloseElement();
        }
        if (EnableLeft)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "sb-resizable__handle sb-resizable__handle--left");
            builder.AddAttribute(16, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e => StartResize(e, SbResizeDirection.Left)));
            builder.CloseElement();
        }
        // A corner handle is rendered only when both of its edges are enabled.
        if (EnableTop && EnableRight)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "sb-resizable__handle sb-resizable__handle--top-right");
            builder.AddAttribute(19, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e => StartResize(e, SbResizeDirection.TopRight)));
            builder.CloseElement();
        }
        if (EnableBottom && EnableRight)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "sb-resizable__handle sb-resizable__handle--bottom-right");
            builder.AddAttribute(22, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e => StartResize(e, SbResizeDirection.BottomRight)));
            builder.CloseElement();
        }
        if (EnableBottom && EnableLeft)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "sb-resizable__handle sb-resizable__handle--bottom-left");
            builder.AddAttribute(25, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e => StartResize(e, SbResizeDirection.BottomLeft)));
            builder.CloseElement();
        }
        if (EnableTop && EnableLeft)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "sb-resizable__handle sb-resizable__handle--top-left");
            builder.AddAttribute(28, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e => StartResize(e, SbResizeDirection.TopLeft)));
            builder.CloseElement();
        }
        builder.CloseElement();
    }
    /// <summary>
    /// Invariant formatting keeps a dot as the decimal separator whatever the current culture. For
    /// example, Width 230.5 and Height 0 give "width: 230.5px".
    /// </summary>
    private string GetStyle()
    {
        var styles = new List<string>();
        
        if (Width > 0) styles.Add(FormattableString.Invariant($"width: {Width}px"));
        if (Height > 0) styles.Add(FormattableString.Invariant($"height: {Height}px"));
        
        return string.Join("; ", styles);
    }

    /// <summary>
    /// Only the handles call this. The direction recorded here decides which sizes OnResizeMove
    /// changes.
    /// </summary>
    private async Task StartResize(MouseEventArgs e, SbResizeDirection direction)
    {
        _isResizing = true;
        _resizeDirection = direction;
        _startX = e.ClientX;
        _startY = e.ClientY;
        // When Width was never set, this snapshot is 0, so the first move is floored at MinWidth:
        // a 30 px drag to the right gives max(50, 0 + 30) = 50.
        _startWidth = Width;
        _startHeight = Height;
        
        // OnResizeStart runs before the script starts reporting moves.
        await OnResizeStart.InvokeAsync();
        // Script reports the pointer to OnResizeMove until release, then calls StopResize.
        _dotNetRef ??= DotNetObjectReference.Create(this);
        await JSRuntime.InvokeVoidAsync("VelneNix.resizable.startResize", _dotNetRef);
    }

    /// <summary>
    /// Called from script while the pointer moves. The dragged edge moves with the pointer from
    /// the snapshot taken at mouse-down, and the size stays within its minimum and maximum.
    /// Example: Width 200 and the right edge dragged 30 px right gives 230; the left edge dragged
    /// 30 px right gives 170.
    /// </summary>
    [JSInvokable]
    public async Task OnResizeMove(double clientX, double clientY)
    {
        // Moves that arrive after StopResize, or before any mouse-down, change nothing.
        if (!_isResizing) return;

        // Top and Bottom handles change only the height, Left and Right only the width, and the
        // corners both; left and top edges grow the size as the pointer moves away from them.
        if (_resizeDirection is not (SbResizeDirection.Top or SbResizeDirection.Bottom))
        {
            var dx = _resizeDirection is SbResizeDirection.Left or SbResizeDirection.TopLeft or SbResizeDirection.BottomLeft
                ? _startX - clientX
                : clientX - _startX;
            // The minimum is applied first and the maximum last, so if MinWidth exceeds MaxWidth
            // the result is MaxWidth. For example, with Min 50 and Max 300, a start of 280 plus 40
            // gives 300.
            Width = Math.Min(MaxWidth ?? double.MaxValue, Math.Max(MinWidth, _startWidth + dx));
            // The parent hears every intermediate width during the drag, not only the final one.
            await WidthChanged.InvokeAsync(Width);
        }
        if (_resizeDirection is not (SbResizeDirection.Left or SbResizeDirection.Right))
        {
            var dy = _resizeDirection is SbResizeDirection.Top or SbResizeDirection.TopLeft or SbResizeDirection.TopRight
                ? _startY - clientY
                : clientY - _startY;
            // Clamped the same way as the width: the minimum first, then MaxHeight, with null
            // meaning no maximum.
            Height = Math.Min(MaxHeight ?? double.MaxValue, Math.Max(MinHeight, _startHeight + dy));
            await HeightChanged.InvokeAsync(Height);
        }
        // Re-renders so the new style takes effect while the pointer is still moving.
        StateHasChanged();
    }

    #endregion

    /// <summary>
    /// Lets a parent check whether a resize is in progress.
    /// </summary>
    public bool IsResizing => _isResizing;

    [JSInvokable]
    public async Task StopResize()
    {
        // Only the first call after a resize raises OnResizeEnd; further calls do nothing.
        if (_isResizing)
        {
            _isResizing = false;
            await OnResizeEnd.InvokeAsync();
            StateHasChanged();
        }
    }

    public void Dispose()
    {
        // Stops script from calling back into this instance; the reference is null if no resize
        // ever started.
        _dotNetRef?.Dispose();
    }

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
}
