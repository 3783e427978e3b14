/*
 * Shows a list of items that can be reordered by HTML drag and drop or by the handle's move
 * callbacks, and optionally removed one at a time. Drag events record a source index in _dragIndex
 * and a target in _dropIndex. OnDrop moves the item between them inside the Items list itself and
 * passes that same list to ItemsChanged. Both indexes return to -1 after every drop, cancelled
 * drop or drag end, and -1 means no drag is active.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Builder;

public partial class SbSortableList<TItem> : ComponentBase
{
    /// <summary>
    /// Stays -1 while no drag is in progress. The render marks the matching rows with the dragging
    /// and drop-target classes.
    /// </summary>
    private int _dragIndex = -1;
    private int _dropIndex = -1;

    #region Parameters

    [Parameter]
    public List<TItem> Items { get; set; } = new();

    [Parameter]
    public EventCallback<List<TItem>> ItemsChanged { get; set; }

    [Parameter]
    public RenderFragment<TItem>? ItemTemplate { get; set; }

    [Parameter]
    public RenderFragment? EmptyTemplate { get; set; }

    [Parameter]
    public bool ShowHandles { get; set; } = true;

    [Parameter]
    public bool Removable { get; set; } = false;

    [Parameter]
    public SbSortableOrientation Orientation { get; set; } = SbSortableOrientation.Vertical;

    [Parameter]
    public bool Disabled { get; set; } = false;

    [Parameter]
    public EventCallback<TItem> OnItemRemoved { get; set; }

    [Parameter]
    public string? Class { get; set; }

    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", string.Concat("sb-sortable-list ", Orientation == SbSortableOrientation.Horizontal ? "sb-sortable-list--horizontal" : "", " ", Class));
        // Each iteration has its own index variable, so each row's handlers act on that row's
        // position as of this render.
        foreach (var (item, index) in Items.Select((item, i) => (item, i)))
        {
            bool isDropTarget = _dropIndex == index;
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", string.Concat("sb-sortable-list__item ", _dragIndex == index ? "sb-sortable-list__item--dragging" : "", " ", isDropTarget ? "sb-sortable-list__item--drop-target" : ""));
            // Written as strings because the HTML draggable attribute takes "true" or "false".
            builder.AddAttribute(4, "draggable", Disabled ? "false" : "true");
            builder.AddAttribute(5, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragStart(index)));
            builder.AddAttribute(6, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragEnter(index)));
            // Cancelling dragover is what lets the browser fire drop on a row.
            builder.AddEventPreventDefaultAttribute(7, "ondragover", true);
            builder.AddAttribute(8, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnDrop));
            builder.AddAttribute(9, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, OnDragEnd));
            if (ShowHandles)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "sb-sortable-list__handle");
                builder.OpenComponent<SbDragHandle>(12);
                // Disabled is passed on to the handle component.
                builder.AddComponentParameter(13, "Disabled", Disabled);
                // At the first or last row these targets fall outside the list, and MoveItem then
                // does nothing.
                builder.AddComponentParameter(13, "OnMoveUp", EventCallback.Factory.Create(this, () => MoveItem(index, index - 1)));
                builder.AddComponentParameter(13, "OnMoveDown", EventCallback.Factory.Create(this, () => MoveItem(index, index + 1)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "sb-sortable-list__content");
            // Without an ItemTemplate the item's own text is shown.
            if (ItemTemplate != null)
                builder.AddContent(16, ItemTemplate.Invoke(item));
            else
                builder.AddContent(16, item?.ToString());
            builder.CloseElement();
            if (Removable)
            {
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "type", "button");
                builder.AddAttribute(19, "class", "sb-sortable-list__remove");
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItem(index)));
                builder.AddAttribute(21, "aria-label", "Remove");
                builder.AddMarkupContent(22, "\n                    ×\n                ");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // The empty template shows only when the list has no items and a template was given;
        // otherwise an empty list renders just the outer div.
        if (!Items.Any() && EmptyTemplate != null)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "sb-sortable-list__empty");
            builder.AddContent(25, EmptyTemplate);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
    private void OnDragStart(int index)
    {
        // With Disabled set, no source is recorded, so later dragenter and drop events do nothing.
        if (Disabled) return;
        _dragIndex = index;
    }

    private void OnDragEnter(int index)
    {
        // Enter events are ignored unless a drag was started in this list.
        if (_dragIndex < 0) return;
        _dropIndex = index;
    }

    private async Task OnDrop()
    {
        // A drop with no source, no target, or onto its own slot only clears the drag state.
        if (_dragIndex < 0 || _dropIndex < 0 || _dragIndex == _dropIndex)
        {
            ResetDrag();
            return;
        }

        var item = Items[_dragIndex];
        Items.RemoveAt(_dragIndex);
        
        // The item takes the target's slot. Example: A B C D, dragging index 0 onto index 2 removes
        // A (B C D) and inserts it at 2, giving B C A D. Dragging index 3 onto index 1 gives A D B C.
        Items.Insert(_dropIndex, item);
        
        // The list passed here is the same instance that was just reordered.
        await ItemsChanged.InvokeAsync(Items);
        ResetDrag();
    }

    /// <summary>
    /// The handle's arrow keys move an item one place up or down, as a drop on that slot would;
    /// past either end nothing moves.
    /// </summary>
    private Task MoveItem(int from, int to)
    {
        // For example, moving index 0 up gives a target of -1, which returns without touching the
        // list.
        if (to < 0 || to >= Items.Count) return Task.CompletedTask;
        _dragIndex = from;
        _dropIndex = to;
        return OnDrop();
    }

    private void OnDragEnd()
    {
        ResetDrag();
    }

    private void ResetDrag()
    {
        _dragIndex = -1;
        _dropIndex = -1;
    }

    /// <summary>
    /// The item is removed and reported through ItemsChanged first; OnItemRemoved then receives the
    /// removed item.
    /// </summary>
    private async Task RemoveItem(int index)
    {
        var item = Items[index];
        Items.RemoveAt(index);
        await ItemsChanged.InvokeAsync(Items);
        await OnItemRemoved.InvokeAsync(item);
    }
}
