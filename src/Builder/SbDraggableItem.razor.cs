using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValdeRa.VelneNix.Components.Builder;

/// <summary>
/// Draggable item wrapper.
/// </summary>
public class SbDraggableItem : ComponentBase
{
    /// <summary>
    /// Set from drag start until drag end; while set, the dragging class is added.
    /// </summary>
    private bool _isDragging = false;

    /// <summary>
    /// Content to render.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }
    
    /// <summary>
    /// Data associated with item.
    /// </summary>
    [Parameter] public object? Data { get; set; }
    
    /// <summary>
    /// Item type for drag operations.
    /// </summary>
    [Parameter] public string? ItemType { get; set; }
    
    /// <summary>
    /// Whether dragging is disabled.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }
    
    /// <summary>
    /// Callback when drag starts.
    /// </summary>
    [Parameter] public EventCallback<SbDragStartEventArgs> OnDragStarted { get; set; }
    
    /// <summary>
    /// Callback when drag ends.
    /// </summary>
    [Parameter] public EventCallback OnDragEnded { get; set; }
    
    /// <summary>
    /// Additional CSS class.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"sb-draggable-item {(_isDragging ? "sb-draggable-item--dragging" : "")} {(Disabled ? "sb-draggable-item--disabled" : "")} {Class}");
        // Disabled makes the element non-draggable in the browser, and OnDragStart also returns
        // early as a second guard.
        builder.AddAttribute(2, "draggable", Disabled ? "false" : "true");
        builder.AddAttribute(3, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, OnDragStart));
        builder.AddAttribute(4, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, OnDragEnd));
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// Raises OnDragStarted with Data and ItemType only. Item, Index and Cancel keep their defaults
    /// of null, 0 and false.
    /// </summary>
    private async Task OnDragStart(DragEventArgs e)
    {
        if (Disabled) return;

        // The flag is set before the callback, so the re-render after this handler shows the
        // dragging class.
        _isDragging = true;
        // The drop zone this item is dropped on reads its data and type from here.
        var state = SbDragState.For(JSRuntime);
        state.Data = Data;
        state.ItemType = ItemType;
        
        var args = new SbDragStartEventArgs
        {
            Data = Data,
            ItemType = ItemType
        };
        
        await OnDragStarted.InvokeAsync(args);
    }

    private async Task OnDragEnd(DragEventArgs e)
    {
        // Drag end always clears the flag and fires OnDragEnded, whether or not a start was
        // raised.
        _isDragging = false;
        var state = SbDragState.For(JSRuntime);
        state.Data = null;
        state.ItemType = null;
        await OnDragEnded.InvokeAsync();
    }
}

/// <summary>
/// Drag start event arguments.
/// </summary>
public class SbDragStartEventArgs : EventArgs
{
    /// <summary>
    /// The dragged item being dragged.
    /// </summary>
    public object? Item { get; set; }

    /// <summary>
    /// Data being dragged.
    /// </summary>
    public object? Data { get; set; }
    
    /// <summary>
    /// Item type.
    /// </summary>
    public string? ItemType { get; set; }

    /// <summary>
    /// Index of item being dragged.
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// Whether drag was cancelled.
    /// </summary>
    public bool Cancel { get; set; }
}

/// <summary>
/// Drop event arguments.
/// </summary>
public class SbDropEventArgs : EventArgs
{
    /// <summary>
    /// Data that was dropped.
    /// </summary>
    public object? Data { get; set; }
    
    /// <summary>
    /// Data type.
    /// </summary>
    public string? DataType { get; set; }
    
    /// <summary>
    /// X coordinate of drop.
    /// </summary>
    public double ClientX { get; set; }
    
    /// <summary>
    /// Y coordinate of drop.
    /// </summary>
    public double ClientY { get; set; }
}
