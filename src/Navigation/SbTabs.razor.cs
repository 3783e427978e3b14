/*
 * Provides a tab strip and its panels. Each `SbTab` child registers with the `SbTabs` it receives
 * as a cascading parameter and unregisters when the parent changes or on disposal. `SbTabs` keeps
 * the tabs in registration order and holds the active tab by reference. The active tab is chosen
 * by the `ActiveTab` id when that matches a tab, otherwise by `ActiveIndex`, both as tabs register
 * and after each parameter update. Selecting a tab updates local state, marks the tab as activated
 * for lazy loading, and raises both change callbacks. Each panel asks the parent whether to render
 * at all and whether to show itself, and is linked to its button through a generated panel id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ValdeRa.VelneNix.Components.Navigation;

/// <summary>
/// Tab container component
/// </summary>
public class SbTabs : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public int ActiveIndex { get; set; }

    [Parameter]
    public EventCallback<int> ActiveIndexChanged { get; set; }

    /// <summary>
    /// When non-empty and matching a registered tab's `Id`, this takes precedence over
    /// `ActiveIndex`.
    /// </summary>
    [Parameter]
    public string? ActiveTab { get; set; }

    [Parameter]
    public EventCallback<string> ActiveTabChanged { get; set; }

    /// <summary>
    /// When true, a tab's panel content is not rendered until the tab has been selected once.
    /// </summary>
    [Parameter]
    public bool LazyLoad { get; set; }

    [Parameter]
    public bool Vertical { get; set; }

    [Parameter]
    public string? Class { get; set; }

    private List<SbTab> _tabs = new();
    private SbTab? _activeTab;

    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-tabs" };
            if (Vertical) classes.Add("sb-tabs--vertical");
            // Whitespace-only values are skipped, so no stray class token is added.
            if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
            return string.Join(" ", classes);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sb-tabs__list");
        builder.AddAttribute(4, "role", "tablist");
        foreach (var tab in _tabs)
        {
            // Compared by reference against the tab stored as active.
            var isActive = tab == _activeTab;

            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "sb-tabs__tab " + (isActive ? "sb-tabs__tab--active" : "") + " " + (tab.Disabled ? "sb-tabs__tab--disabled" : ""));
            builder.AddAttribute(8, "role", "tab");
            // Written as a string because a false boolean attribute would be omitted, while
            // `aria-selected` needs an explicit "false".
            builder.AddAttribute(9, "aria-selected", isActive ? "true" : "false");
            builder.AddAttribute(10, "aria-controls", tab.PanelId);
            // A true value adds the `disabled` attribute and a false one omits it.
            builder.AddAttribute(11, "disabled", tab.Disabled);
            // Each iteration has its own `tab` variable, so each button selects its own tab.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTab(tab)));

            if (tab.Icon != null)
            {
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "sb-tabs__tab-icon");
                builder.AddContent(15, tab.Icon);
                builder.CloseElement();
            }

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "sb-tabs__tab-label");
            builder.AddContent(18, tab.Label);
            builder.CloseElement();

            if (tab.Badge != null)
            {
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "sb-tabs__tab-badge");
                builder.AddContent(21, tab.Badge);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(22, "\n    \n    ");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "sb-tabs__content");
        builder.OpenComponent<CascadingValue<SbTabs>>(25);
        builder.AddComponentParameter(26, "Value", this);
        // Cascading this instance is what lets each `SbTab` child receive its `Parent`.
        builder.AddComponentParameter(27, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(28, ChildContent)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    internal void RegisterTab(SbTab tab)
    {
        if (!_tabs.Contains(tab))
        {
            _tabs.Add(tab);
            
            // Set initial active tab
            bool shouldActivate = false;
            
            // The first tab to register always becomes active, even if `ActiveTab` names another
            // one. For example, with `ActiveTab` "b" and tabs a then b, a is active first and is
            // replaced when b registers.
            if (_tabs.Count == 1)
            {
                shouldActivate = true;
            }
            else if (!string.IsNullOrEmpty(ActiveTab) && tab.Id == ActiveTab)
            {
                shouldActivate = true;
            }
            else if (string.IsNullOrEmpty(ActiveTab) && _tabs.IndexOf(tab) == ActiveIndex)
            {
                shouldActivate = true;
            }
            
            if (shouldActivate)
            {
                // No `MarkActivated` call here. The panel still renders under lazy loading because
                // it is the active tab.
                _activeTab = tab;
            }
            
            StateHasChanged();
        }
    }

    internal void UnregisterTab(SbTab tab)
    {
        _tabs.Remove(tab);
        // If the active tab is removed, the first remaining tab becomes active without raising any
        // callback. When no tabs remain, the reference is left unchanged.
        if (_activeTab == tab && _tabs.Any())
        {
            _activeTab = _tabs.First();
        }
        StateHasChanged();
    }

    internal bool IsTabActive(SbTab tab) => _activeTab == tab;

    internal bool ShouldRenderTab(SbTab tab)
    {
        // If lazy loading and this tab isn't active and hasn't been activated before, don't render
        if (LazyLoad && _activeTab != tab && !tab.HasBeenActivated) return false;
        // Without lazy loading, every panel renders, and inactive ones are only hidden.
        return true;
    }

    private async Task SelectTab(SbTab tab)
    {
        // Disabled tabs are ignored here as well as through the button's `disabled` attribute.
        if (tab.Disabled) return;

        _activeTab = tab;
        // Once marked, a lazily loaded panel stays rendered, though hidden, after the user
        // switches away.
        tab.MarkActivated();
        var index = _tabs.IndexOf(tab);
        // Both values are kept locally too, so a host that binds neither keeps the chosen tab
        // when it re-renders. ActiveTab follows only where it is in use, since it wins over
        // ActiveIndex, so a host that sets ActiveIndex later still moves the tabs.
        ActiveIndex = index;
        if (!string.IsNullOrEmpty(ActiveTab)) ActiveTab = tab.Id;

        // Index is raised first, then id. An unbound callback does nothing.
        await ActiveIndexChanged.InvokeAsync(index);
        await ActiveTabChanged.InvokeAsync(tab.Id);
    }

    protected override void OnParametersSet()
    {
        // Before any tab registers there is nothing to choose, and `RegisterTab` picks the initial
        // tab instead.
        if (!_tabs.Any()) return;

        // Set active tab based on parameters
        if (!string.IsNullOrEmpty(ActiveTab))
        {
            // Tabs with duplicate ids resolve to the first one registered. An id with no match
            // falls through to the index rule.
            var tabById = _tabs.FirstOrDefault(t => t.Id == ActiveTab);
            if (tabById != null)
            {
                _activeTab = tabById;
                return;
            }
        }

        // An out-of-range index leaves the current active tab unchanged.
        if (ActiveIndex >= 0 && ActiveIndex < _tabs.Count)
        {
            _activeTab = _tabs[ActiveIndex];
        }
    }
}

/// <summary>
/// Individual tab
/// </summary>
public class SbTab : ComponentBase, IDisposable
{
    [Parameter]
    public string Id { get; set; } = default!;

    [Parameter]
    public string Label { get; set; } = "";

    [Parameter]
    public RenderFragment? Icon { get; set; }

    [Parameter]
    public RenderFragment? Badge { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [CascadingParameter]
    public SbTabs? Parent
    {
        get => _parent;
        // Registration only moves when a different parent arrives, so receiving the same cascaded
        // parent on each render does not re-register the tab.
        set
        {
            if (_parent != value)
            {
                _parent?.UnregisterTab(this);
                _parent = value;
                _parent?.RegisterTab(this);
            }
        }
    }

    private SbTabs? _parent;

    /// <summary>
    /// Generated once per instance as `tab-panel-` followed by 32 hex digits without hyphens, and
    /// shared by the panel's `id` and the button's `aria-controls`.
    /// </summary>
    internal string PanelId { get; } = $"tab-panel-{Guid.NewGuid():N}";
    /// <summary>
    /// Set only by `MarkActivated` and never reset for the life of the instance.
    /// </summary>
    internal bool HasBeenActivated { get; private set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without a parent, or when lazy loading holds the panel back, nothing is rendered.
        if (_parent != null && _parent.ShouldRenderTab(this))
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sb-tab-panel sb-tabs__panel " + (_parent.IsTabActive(this) ? "sb-tab-panel--active" : ""));
            builder.AddAttribute(2, "role", "tabpanel");
            builder.AddAttribute(3, "id", PanelId);
            // Inactive panels stay in the DOM with the `hidden` attribute, so their state survives
            // tab switches.
            builder.AddAttribute(4, "hidden", !_parent.IsTabActive(this));
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
    }

    internal void MarkActivated() => HasBeenActivated = true;

    public void Dispose()
    {
        // Removes this tab's button from the parent, which picks a new active tab if this one was
        // active.
        _parent?.UnregisterTab(this);
    }
}
