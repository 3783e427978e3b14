/*
 * Keeps the set of open child items and passes itself to them as a cascading value. Each item
 * calls EnsureDefaultExpanded once on start-up, asks IsExpanded when its parameters are set, and
 * routes clicks through ToggleItem. When Multiple is false the set holds at most one item, so
 * opening one closes the rest.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Navigation;

public class SbAccordion : ComponentBase {
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public bool Multiple { get; set; } = false;

    [Parameter]
    public EventCallback<HashSet<SbAccordionItem>> OnExpandedChanged { get; set; }

    [Parameter]
    public string? Class { get; set; }

    private HashSet<SbAccordionItem> _expandedItems = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-accordion " + Class);
        // The items inside ChildContent receive this instance as their Parent cascading parameter.
        builder.OpenComponent<CascadingValue<SbAccordion>>(2);
        builder.AddComponentParameter(3, "Value", this);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(childBuilder => {
            childBuilder.AddContent(5, ChildContent);
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    internal bool IsExpanded(SbAccordionItem item) {
        return _expandedItems.Contains(item);
    }

    internal void EnsureDefaultExpanded(SbAccordionItem item) {
        // The Contains check keeps a default-expanded item that is already open from clearing the
        // others.
        if (item.DefaultExpanded && !_expandedItems.Contains(item)) {
            if (!Multiple) {
                // The item closed here reads its state again when the accordion renders.
                if (_expandedItems.Count > 0) StateHasChanged();
                _expandedItems.Clear();
            }
            _expandedItems.Add(item);
        }
    }

    /// <summary>
    /// A click on an open item closes it. Otherwise, with Multiple false, the set is emptied first:
    /// with A open, a click on B leaves only B, and a second click on B leaves none open.
    /// </summary>
    internal async Task ToggleItem(SbAccordionItem item) {
        if (_expandedItems.Contains(item)) {
            _expandedItems.Remove(item);
        } else {
            if (!Multiple) {
                _expandedItems.Clear();
            }
            _expandedItems.Add(item);
        }

        StateHasChanged();
        // The handler receives the accordion's own set instance.
        await OnExpandedChanged.InvokeAsync(_expandedItems);
    }
}
