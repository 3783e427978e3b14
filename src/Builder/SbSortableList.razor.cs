using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Builder;

public partial class SbSortableList<TItem> : ComponentBase
{
    /// <summary>
    /// -1 means no drag is in progress; both indices return to -1 after every drop or drag end.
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

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", string.Concat("sb-sortable-list ", Orientation == SbSortableOrientation.Horizontal ? "sb-sortable-list--horizontal" : "", " ", Class));
        // The index is copied per item so each handler lambda keeps its own position.
        foreach (var (item, index) in Items.Select((item, i) => (item, i)))
        {
            bool isDropTarget = _dropIndex == index;
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", string.Concat("sb-sortable-list__item ", _dragIndex == index ? "sb-sortable-list__item--dragging" : "", " ", isDropTarget ? "sb-sortable-list__item--drop-target" : ""));
            // A disabled list renders items as not draggable, and OnDragStart ignores them too.
            __builder.AddAttribute(4, "draggable", Disabled ? "false" : "true");
            __builder.AddAttribute(5, "ondragstart", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragStart(index)));
            __builder.AddAttribute(6, "ondragenter", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragEnter(index)));
            // The browser allows a drop only when dragover is cancelled, so this is required for
            // ondrop to fire.
            __builder.AddEventPreventDefaultAttribute(7, "ondragover", true);
            __builder.AddAttribute(8, "ondrop", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DragEventArgs>(this, OnDrop));
            __builder.AddAttribute(9, "ondragend", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<DragEventArgs>(this, OnDragEnd));
            if (ShowHandles)
            {
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "sb-sortable-list__handle");
                __builder.OpenComponent<SbDragHandle>(12);
                __builder.AddComponentParameter(13, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Disabled));
                __builder.AddComponentParameter(13, "OnMoveUp", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => MoveItem(index, index - 1)));
                __builder.AddComponentParameter(13, "OnMoveDown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => MoveItem(index, index + 1)));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "sb-sortable-list__content");
            // Without an ItemTemplate the item's own text is shown.
            if (ItemTemplate != null)
                __builder.AddContent(16, ItemTemplate.Invoke(item));
            else
                __builder.AddContent(16, item?.ToString());
            __builder.CloseElement();
            if (Removable)
            {
                __builder.OpenElement(17, "button");
                __builder.AddAttribute(18, "type", "button");
                __builder.AddAttribute(19, "class", "sb-sortable-list__remove");
                __builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => RemoveItem(index)));
                __builder.AddAttribute(21, "aria-label", "Remove");
                __builder.AddMarkupContent(22, "\n                    ×\n                ");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // The empty template shows only when there are no items and a template is supplied.
        if (!Items.Any() && EmptyTemplate != null)
        {
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "sb-sortable-list__empty");
            __builder.AddContent(25, EmptyTemplate);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
    private void OnDragStart(int index)
    {
        if (Disabled) return;
        _dragIndex = index;
    }

    private void OnDragEnter(int index)
    {
        // Ignored unless a drag started in this list, so dragging foreign content over it sets no
        // target.
        if (_dragIndex < 0) return;
        _dropIndex = index;
    }

    private async Task OnDrop()
    {
        // A missing source or target, or a drop onto the item's own slot, just clears state.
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
        
        // Items is changed in place, and that same list instance is passed to the callback.
        await ItemsChanged.InvokeAsync(Items);
        ResetDrag();
    }

    /// <summary>
    /// The handle's arrow keys move an item one place up or down, as a drop on that slot would;
    /// past either end nothing moves.
    /// </summary>
    private Task MoveItem(int from, int to)
    {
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
    /// ItemsChanged fires before OnItemRemoved, so the removal handler sees the list without the
    /// item.
    /// </summary>
    private async Task RemoveItem(int index)
    {
        var item = Items[index];
        Items.RemoveAt(index);
        await ItemsChanged.InvokeAsync(Items);
        await OnItemRemoved.InvokeAsync(item);
    }
}
