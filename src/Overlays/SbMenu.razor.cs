using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValdeRa.VelneNix.Components.Overlays;

/// <summary>
/// A dropdown menu anchored to a trigger element, containing <see cref="SbMenuItem"/> children.
/// </summary>
public class SbMenu : ComponentBase, IDisposable
{
    /// <summary>
    /// Injected JS runtime for click-away detection interop.
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    private ElementReference _anchorRef;
    private ElementReference _menuRef;
    private DotNetObjectReference<SbMenu>? _dotNetRef;
    private int _focusedIndex = -1;
    
    private List<SbMenuItem> _items = [];

    /// <summary>
    /// Controls whether the menu is visible.
    /// </summary>
    [Parameter]
    public bool Open { get; set; }

    /// <summary>
    /// Callback invoked when the menu requests to close.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>
    /// Placement relative to the trigger element.
    /// </summary>
    [Parameter]
    public SbPlacement Placement { get; set; } = SbPlacement.BottomStart;

    /// <summary>
    /// The trigger content/element used to anchor the menu.
    /// </summary>
    [Parameter]
    public RenderFragment? AnchorContent { get; set; }

    /// <summary>
    /// Menu items (<see cref="SbMenuItem"/> children).
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Whether clicking an item closes the menu.
    /// </summary>
    [Parameter]
    public bool CloseOnItemClick { get; set; } = true;

    /// <summary>
    /// Additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    private string MenuCssClass
    {
        get
        {
            var classes = new List<string> { "sb-menu" };
            classes.Add($"sb-menu--{Placement.ToCssClass()}");

            if (!string.IsNullOrWhiteSpace(Class))
            {
                classes.Add(Class);
            }

            return string.Join(" ", classes);
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-menu-anchor");
        builder.AddElementReferenceCapture(2, value => _anchorRef = value);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleAnchorKeyDown));
        builder.AddContent(5, AnchorContent);
        builder.CloseElement();

        if (Open)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", MenuCssClass);
            builder.AddAttribute(8, "role", "menu");
            builder.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleMenuKeyDown));
            // Stopping click propagation keeps clicks inside the menu from reaching outer handlers
            // that would treat them as outside clicks.
            builder.AddEventStopPropagationAttribute(10, "onclick", true);
            builder.AddAttribute(11, "tabindex", "-1");
            builder.AddElementReferenceCapture(12, value => _menuRef = value);

            // Items find their menu through this cascading value; items rendered outside an open
            // menu get no parent and are not registered.
            builder.OpenComponent<CascadingValue<SbMenu>>(13);
            builder.AddComponentParameter(14, "Value", this);
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(16, ChildContent)));
            builder.CloseComponent();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Called by child <see cref="SbMenuItem"/> to register itself.
    /// </summary>
    internal void RegisterItem(SbMenuItem item)
    {
        // Items may render again with the same instance; the check keeps each registered once so
        // navigation indices stay stable.
        if (!_items.Contains(item))
        {
            _items.Add(item);
        }
    }

    /// <summary>
    /// Called by child <see cref="SbMenuItem"/> to unregister itself.
    /// </summary>
    internal void UnregisterItem(SbMenuItem item)
    {
        _items.Remove(item);
    }

    /// <summary>
    /// Called by child <see cref="SbMenuItem"/> when clicked.
    /// </summary>
    internal async Task OnItemClickAsync()
    {
        if (CloseOnItemClick)
        {
            await CloseAsync();
        }
    }

    private async Task Toggle()
    {
        await OpenChanged.InvokeAsync(!Open);
    }

    private async Task CloseAsync()
    {
        // Resetting the index makes the next opening start navigation from the first or last item
        // rather than the old position.
        _focusedIndex = -1;
        await OpenChanged.InvokeAsync(false);
    }

    private async Task HandleAnchorKeyDown(KeyboardEventArgs args)
    {
        // Enter and Space on a button anchor already click it, which toggles the menu.
        if (args.Key == "ArrowDown")
        {
            await OpenChanged.InvokeAsync(true);
        }
    }

    private async Task HandleMenuKeyDown(KeyboardEventArgs args)
    {
        // Indices refer to the enabled items only, so disabled items are skipped and the index is
        // not a position in _items.
        var enabledItems = _items.Where(i => !i.Disabled).ToList();
        // With no enabled items there is nothing to move to, and Escape and Tab are ignored too
        // because this return comes first.
        if (enabledItems.Count == 0) return;

        switch (args.Key)
        {
            case "ArrowDown":
                // Wraps past the last item back to the first; starting from -1, the first
                // ArrowDown focuses index 0.
                _focusedIndex = (_focusedIndex + 1) % enabledItems.Count;
                await FocusItemAsync(_focusedIndex);
                break;
            case "ArrowUp":
                // From -1 or 0 this jumps to the last enabled item, so ArrowUp on a fresh menu
                // lands at the bottom.
                _focusedIndex = _focusedIndex > 0 ? _focusedIndex - 1 : enabledItems.Count - 1;
                await FocusItemAsync(_focusedIndex);
                break;
            case "Home":
                _focusedIndex = 0;
                await FocusItemAsync(_focusedIndex);
                break;
            case "End":
                _focusedIndex = enabledItems.Count - 1;
                await FocusItemAsync(_focusedIndex);
                break;
            case "Escape":
                await CloseAsync();
                break;
            case "Tab":
                await CloseAsync();
                break;
        }
    }

    private async Task FocusItemAsync(int index)
    {
        // The enabled list is rebuilt, so if an item was disabled or removed since the key press
        // the index may point elsewhere or be out of range, which is then ignored.
        var enabledItems = _items.Where(i => !i.Disabled).ToList();
        if (index >= 0 && index < enabledItems.Count)
        {
            await enabledItems[index].FocusAsync();
        }
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The object reference is created once and reused for every register call; it is
            // released in Dispose.
            _dotNetRef = DotNetObjectReference.Create(this);
        }

        // Register click-away on every render while the menu is open.
        if (Open)
        {
            // The JS side calls OnClickAway by name, so renaming that method breaks the callback.
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.register", _anchorRef, _dotNetRef, "OnClickAway");
        }
        else
        {
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        }
    }

    /// <summary>
    /// Called from JS when a click lands outside the menu. Closes the menu if it
    /// is currently open.
    /// </summary>
    [JSInvokable]
    public async Task OnClickAway()
    {
        if (Open)
        {
            await CloseAsync();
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
