using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValdeRa.VelneNix.Components.Overlays;

/// <summary>
/// A single menu item. Registers itself with the parent <see cref="SbMenu"/> for
/// keyboard navigation coordination.
/// </summary>
public class SbMenuItem : ComponentBase, IDisposable
{
    /// <summary>
    /// Injected JS runtime for focus management interop.
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [CascadingParameter]
    private SbMenu? ParentMenu { get; set; }

    /// <summary>
    /// The item text (used when no ChildContent is provided).
    /// </summary>
    [Parameter]
    public string? Text { get; set; }

    /// <summary>
    /// Custom item content (overrides <see cref="Text"/>).
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Optional icon content rendered before the text.
    /// </summary>
    [Parameter]
    public RenderFragment? Icon { get; set; }

    /// <summary>
    /// Optional keyboard shortcut text displayed on the right.
    /// </summary>
    [Parameter]
    public string? Shortcut { get; set; }

    /// <summary>
    /// Whether the item is disabled.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Callback invoked when the item is clicked.
    /// </summary>
    [Parameter]
    public EventCallback OnClick { get; set; }

    /// <summary>
    /// Additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    private ElementReference _elementRef;

    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-menu-item" };

            if (Disabled)
            {
                classes.Add("sb-menu-item--disabled");
            }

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
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", CssClass);
        builder.AddAttribute(3, "role", "menuitem");
        builder.AddAttribute(4, "disabled", Disabled);
        // Disabled items get tabindex -1 so Tab skips them, matching their exclusion from arrow
        // navigation.
        builder.AddAttribute(5, "tabindex", Disabled ? -1 : 0);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        // The browser's own click for Enter and Space is prevented, so HandleKeyDown alone
        // activates the item from the keyboard.
        builder.AddEventPreventDefaultAttribute(7, "onkeydown", true);
        builder.AddElementReferenceCapture(8, value => _elementRef = value);

        if (Icon != null)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "sb-menu-item__icon");
            builder.AddContent(11, Icon);
            builder.CloseElement();
        }

        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "sb-menu-item__text");
        if (ChildContent != null)
        {
            builder.AddContent(14, ChildContent);
        }
        else
        {
            builder.AddContent(15, Text);
        }
        builder.CloseElement();

        if (!string.IsNullOrEmpty(Shortcut))
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "sb-menu-item__shortcut");
            builder.AddContent(18, Shortcut);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Registration order is render order, which is the order arrow keys move through.
        ParentMenu?.RegisterItem(this);
    }

    private async Task HandleClick()
    {
        if (!Disabled)
        {
            // The item's own callback runs before the menu may close, so the handler still sees
            // the menu open.
            await OnClick.InvokeAsync();
            if (ParentMenu != null)
            {
                await ParentMenu.OnItemClickAsync();
            }
        }
    }

    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        // Disabled is checked here and again in HandleClick, so keyboard activation of a disabled
        // item does nothing.
        if (args.Key is "Enter" or " " && !Disabled)
        {
            await HandleClick();
        }
    }

    internal async Task FocusAsync()
    {
        await JSRuntime.InvokeVoidAsync("VelneNix.focus.set", _elementRef);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Unregistering on dispose keeps removed items out of the parent's navigation list.
        ParentMenu?.UnregisterItem(this);
    }
}
