/*
 * Renders a tree by emitting one `SbTreeViewNode` at level 0 for each top-level item, handing each
 * node the selector functions, and cascading this tree so descendants can reach its internal
 * methods. Selection and checked state live here: `SelectItem` updates `SelectedItem` and
 * re-renders, and `ToggleCheck` edits `CheckedItems` in place before raising the matching
 * callback. Expansion state is not stored; `ToggleItem` only forwards to `OnToggle`, and
 * `IsExpandedSelector` is passed through to the nodes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Navigation;

/// <summary>
/// Hierarchical tree view with expand/collapse
/// </summary>
/// <typeparam name="TItem">Type of items in the tree</typeparam>
public class SbTreeView<TItem> : ComponentBase
{
    [Parameter]
    public IEnumerable<TItem> Items { get; set; } = Enumerable.Empty<TItem>();

    /// <summary>
    /// The default returns no children, so without a selector the tree is flat.
    /// </summary>
    [Parameter]
    public Func<TItem, IEnumerable<TItem>> ChildSelector { get; set; } = _ => Enumerable.Empty<TItem>();

    /// <summary>
    /// The default uses `ToString`, and a null item gives an empty string.
    /// </summary>
    [Parameter]
    public Func<TItem, string> TextSelector { get; set; } = item => item?.ToString() ?? "";

    [Parameter]
    public Func<TItem, string?>? IconSelector { get; set; }

    [Parameter]
    public Func<TItem, bool>? IsExpandedSelector { get; set; }

    [Parameter]
    public Func<TItem, bool>? IsSelectedSelector { get; set; }

    [Parameter]
    public TItem? SelectedItem { get; set; }

    [Parameter]
    public EventCallback<TItem?> SelectedItemChanged { get; set; }

    [Parameter]
    public EventCallback<TItem> OnToggle { get; set; }

    [Parameter]
    public bool ShowCheckboxes { get; set; }

    /// <summary>
    /// Mutated in place by `ToggleCheck`, and that same instance is passed to
    /// `CheckedItemsChanged`. Membership uses `TItem`'s default equality.
    /// </summary>
    [Parameter]
    public HashSet<TItem> CheckedItems { get; set; } = new();

    [Parameter]
    public EventCallback<HashSet<TItem>> CheckedItemsChanged { get; set; }

    [Parameter]
    public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-treeview " + Class);
        builder.AddAttribute(2, "role", "tree");
        builder.OpenComponent<CascadingValue<SbTreeView<TItem>>>(3);
        builder.AddComponentParameter(4, "Value", this);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(childBuilder =>
        {
            // Nodes carry no key, so on re-render they are matched to earlier ones by position.
            foreach (var item in Items)
            {
                childBuilder.OpenComponent<SbTreeViewNode<TItem>>(6);
                childBuilder.AddComponentParameter(7, "Item", item);
                childBuilder.AddComponentParameter(8, "Level", 0);
                childBuilder.AddComponentParameter(9, "ChildSelector", ChildSelector);
                childBuilder.AddComponentParameter(10, "TextSelector", TextSelector);
                childBuilder.AddComponentParameter(11, "IconSelector", IconSelector);
                childBuilder.AddComponentParameter(12, "IsExpandedSelector", IsExpandedSelector);
                childBuilder.AddComponentParameter(13, "IsSelectedSelector", IsSelectedSelector);
                childBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    internal async Task SelectItem(TItem item)
    {
        SelectedItem = item;
        // The whole tree renders again, so the node chosen before loses its highlight.
        StateHasChanged();
        await SelectedItemChanged.InvokeAsync(item);
    }

    internal async Task ToggleItem(TItem item)
    {
        // Nothing is recorded here, so whether a node is expanded depends on what the host does in
        // response.
        await OnToggle.InvokeAsync(item);
    }

    internal bool IsSelected(TItem item)
    {
        // A supplied selector fully replaces the `SelectedItem` comparison.
        if (IsSelectedSelector != null)
            return IsSelectedSelector(item);
        
        if (SelectedItem == null) return false;
        return EqualityComparer<TItem>.Default.Equals(item, SelectedItem);
    }

    internal async Task ToggleCheck(TItem item, bool isChecked)
    {
        // Adding an item that is already present, or removing one that is absent, leaves the set
        // unchanged, but the callback is still raised.
        if (isChecked)
            CheckedItems.Add(item);
        else
            CheckedItems.Remove(item);
        
        await CheckedItemsChanged.InvokeAsync(CheckedItems);
    }

    internal bool IsChecked(TItem item) => CheckedItems.Contains(item);
}
