using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace ValdeRa.VelneNix.Components.Overlays;

/// <summary>
/// Context menu component that appears on right-click.
/// </summary>
public class SbContextMenu : ComponentBase, IDisposable
{
    /// <summary>
    /// Gets or sets the content that triggers the context menu.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets the menu content.
    /// </summary>
    [Parameter]
    public RenderFragment? MenuContent { get; set; }

    /// <summary>
    /// Gets or sets whether the menu is disabled.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Gets or sets the event callback when the menu opens.
    /// </summary>
    [Parameter]
    public EventCallback<SbContextMenuEventArgs> OnOpen { get; set; }

    /// <summary>
    /// Gets or sets the event callback when the menu closes.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Gets or sets the additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    private ElementReference _triggerRef;
    private bool _isOpen;
    private double _x;
    private double _y;

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-context-menu-trigger");
        // The event arguments carry viewport coordinates. These are used directly as left and top
        // positions in pixels.
        builder.AddAttribute(2, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, OnContextMenu));
        // Prevents the browser's own context menu on every right-click, even when Disabled is set.
        builder.AddEventPreventDefaultAttribute(3, "oncontextmenu", true);
        builder.AddElementReferenceCapture(4, reference => _triggerRef = reference);
        builder.AddContent(5, this.ChildContent);
        builder.CloseElement();

        if (_isOpen)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "sb-context-menu-overlay");
            // Clicking anywhere outside the menu hits the overlay and closes the menu.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", $"sb-context-menu {this.Class}");
            // The values are formatted with the invariant culture, so a culture that uses a comma
            // as the decimal separator still produces a valid CSS length.
            builder.AddAttribute(11, "style", FormattableString.Invariant($"left: {_x}px; top: {_y}px"));
            // Keeps clicks inside the menu from bubbling to the overlay. Otherwise every menu
            // click would close the menu before its own handler runs.
            builder.AddEventStopPropagationAttribute(12, "onclick", true);
            builder.AddContent(13, this.MenuContent);
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    /// <summary>
    /// A Disabled menu ignores the event, and OnOpen is not raised.
    /// </summary>
    private async Task OnContextMenu(MouseEventArgs e)
    {
        if (this.Disabled)
        {
            return;
        }

        var args = new SbContextMenuEventArgs
        {
            X = e.ClientX,
            Y = e.ClientY,
        };

        // Subscribers can veto opening by setting Cancel on the arguments. The position and open
        // state are applied only after the callback has finished.
        await this.OnOpen.InvokeAsync(args);

        if (!args.Cancel)
        {
            _x = e.ClientX;
            _y = e.ClientY;
            _isOpen = true;
        }
    }

    /// <summary>
    /// Closes the context menu.
    /// </summary>
    public async Task Close()
    {
        // OnClose is raised even if the menu was already closed.
        _isOpen = false;
        // Called from code, such as an item's handler, no event re-renders the menu by itself.
        StateHasChanged();
        await this.OnClose.InvokeAsync();
    }

    /// <inheritdoc/>
    public void Dispose()
    {
    }
}
