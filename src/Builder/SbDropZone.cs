/*
 * Renders a drop target that tracks whether a drag is hovering over it and shows caller content, a
 * drop indicator or a placeholder. On drop it raises OnItemDropped with the data and type read
 * from the shared drag state, along with the pointer position. _isDragOver is the only local
 * state: dragover sets it and raises OnDragEnter once, and dragleave and drop clear it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValdeRa.VelneNix.Components.Builder;

/// <summary>
/// Drop zone for drag and drop in builders.
/// </summary>
public class SbDropZone : ComponentBase
{
    /// <summary>
    /// This is true between the first dragover and the next dragleave or drop. It drives the
    /// drag-over class and picks which fallback content shows.
    /// </summary>
    private bool _isDragOver;
    
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string PlaceholderText { get; set; } = "Drag items here";
    [Parameter] public string DropText { get; set; } = "Drop here";
    [Parameter] public string[]? AcceptedTypes { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback<SbDropEventArgs> OnItemDropped { get; set; }
    [Parameter] public EventCallback OnDragEnter { get; set; }
    [Parameter] public EventCallback OnDragExit { get; set; }
    [Parameter] public string? Class { get; set; }

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"sb-dropzone {(_isDragOver ? "sb-dropzone--drag-over" : "")} {(Disabled ? "sb-dropzone--disabled" : "")} {Class}");
        builder.AddAttribute(2, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, OnDragOver));
        // Browsers only allow a drop on an element whose dragover default is cancelled, so without
        // this ondrop would never fire.
        builder.AddEventPreventDefaultAttribute(3, "ondragover", true);
        builder.AddAttribute(4, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, OnDragLeave));
        builder.AddAttribute(5, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnDrop));
        // Cancelling the drop default keeps the browser from handling the payload itself, such as
        // opening a dropped file or link.
        builder.AddEventPreventDefaultAttribute(6, "ondrop", true);
        // ChildContent wins over both fallbacks, so a zone with content shows no indicator and
        // only the drag-over class signals the hover.
        if (ChildContent != null)
        {
            builder.AddContent(7, ChildContent);
        }
        else if (_isDragOver)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "sb-dropzone__indicator");
            builder.AddMarkupContent(10, "<span class=\"sb-dropzone__icon\">+</span>\n            ");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "sb-dropzone__text");
            builder.AddContent(13, DropText);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "sb-dropzone__placeholder");
            builder.AddMarkupContent(16, "<span class=\"sb-dropzone__icon\">↓</span>\n            ");
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "sb-dropzone__text");
            builder.AddContent(19, PlaceholderText);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
    
    private async Task OnDragOver(DragEventArgs e)
    {
        if (Disabled) return;
        
        // dragover fires repeatedly while the pointer moves, so the flag turns that stream into a
        // single OnDragEnter per hover.
        if (!_isDragOver)
        {
            _isDragOver = true;
            await OnDragEnter.InvokeAsync();
        }
    }
    
    private async Task OnDragLeave(DragEventArgs e)
    {
        // Browsers also fire dragleave when the pointer crosses into a child element; the next
        // dragover then sets the flag and raises OnDragEnter again.
        _isDragOver = false;
        await OnDragExit.InvokeAsync();
    }
    
    private async Task OnDrop(DragEventArgs e)
    {
        if (Disabled) return;
        
        _isDragOver = false;

        // The dragged SbDraggableItem left its data and type in this user's drag state; a zone
        // with AcceptedTypes ignores a drop of any other type.
        var state = SbDragState.For(JSRuntime);
        var (data, type) = (state.Data, state.ItemType);
        // The state is cleared before the type check, so a rejected drop still uses up the drag
        // data.
        state.Data = null;
        state.ItemType = null;
        // For example, AcceptedTypes ["block"] with type "image" or null returns here without
        // raising OnItemDropped. A null or empty AcceptedTypes accepts every type.
        if (AcceptedTypes is { Length: > 0 } && (type is null || !AcceptedTypes.Contains(type))) return;

        var args = new SbDropEventArgs
        {
            Data = data,
            DataType = type,
            ClientX = e.ClientX,
            ClientY = e.ClientY
        };
        
        await OnItemDropped.InvokeAsync(args);
    }
}
