using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Overlays;

/// <summary>
/// A side panel overlay (drawer/sidesheet) with optional modal backdrop and focus trap.
/// </summary>
public class SbDrawer : ComponentBase, IAsyncDisposable
{
    [Inject]
    private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

    /// <summary>
    /// Injected JS runtime for dialog interop calls.
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "ElementReference is a value type, not an IDisposable")]
    private ElementReference _dialogRef;
    private bool _isOpen;
    private bool _hasRendered;

    /// <summary>
    /// Controls whether the drawer is visible.
    /// </summary>
    [Parameter]
    public bool Open { get; set; }

    /// <summary>
    /// Callback invoked when the drawer requests to close.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>
    /// Which edge of the screen the drawer slides in from.
    /// </summary>
    [Parameter]
    public SbDrawerPlacement Placement { get; set; }

    /// <summary>
    /// Modal mode: shows a backdrop overlay that blocks interaction.
    /// </summary>
    [Parameter]
    public bool Modal { get; set; } = true;

    /// <summary>
    /// Width of the drawer when placed at start/end.
    /// </summary>
    [Parameter]
    public string Width { get; set; } = "320px";

    /// <summary>
    /// Height of the drawer when placed at top/bottom.
    /// </summary>
    [Parameter]
    public string Height { get; set; } = "320px";

    /// <summary>
    /// Optional header title text.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Optional header content (overrides <see cref="Title"/>).
    /// </summary>
    [Parameter]
    public RenderFragment? Header { get; set; }

    /// <summary>
    /// Optional footer content.
    /// </summary>
    [Parameter]
    public RenderFragment? Footer { get; set; }

    /// <summary>
    /// The body content of the drawer.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Whether pressing Escape closes the drawer.
    /// </summary>
    [Parameter]
    public bool CloseOnEscape { get; set; } = true;

    /// <summary>
    /// Whether clicking the backdrop closes the drawer.
    /// </summary>
    [Parameter]
    public bool CloseOnBackdropClick { get; set; } = true;

    /// <summary>
    /// Additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Additional inline styles.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Captures any additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// A Header fragment wins over Title; the close button only exists when either is set, so a
    /// drawer without both has no built-in close button.
    /// </summary>
    private bool ShowHeader => Header != null || Title != null;

    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-drawer" };
            // Placement names are lowercased into the modifier, so a value named Start yields the
            // class sb-drawer--start.
            classes.Add($"sb-drawer--{Placement.ToString().ToLowerInvariant()}");
            if (Modal)
            {
                classes.Add("sb-drawer--modal");
            }
            if (!string.IsNullOrWhiteSpace(Class))
            {
                classes.Add(Class);
            }
            return string.Join(" ", classes);
        }
    }

    private string StyleValue
    {
        get
        {
            var styles = new List<string>();

            // Start and End set only a width, every other placement only a height, so Width is
            // ignored for top and bottom drawers and Height for side ones.
            switch (Placement)
            {
                case SbDrawerPlacement.Start:
                case SbDrawerPlacement.End:
                    styles.Add($"--sb-drawer-width: {Width}");
                    break;
                default:
                    styles.Add($"--sb-drawer-height: {Height}");
                    break;
            }

            if (!string.IsNullOrWhiteSpace(Style))
            {
                styles.Add(Style);
            }

            // Caller styles come last so they can override the size variable, for example
            // "--sb-drawer-width: 320px; color: red".
            return string.Join("; ", styles);
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The whole drawer is a native dialog element so the browser supplies the backdrop, top
        // layer and Escape cancel event; show and close go through JS because Blazor cannot call
        // dialog methods directly.
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", StyleValue);
        // Clicks inside the panel are stopped at the container below, so a click reaching the
        // dialog itself landed on the backdrop area and counts as a backdrop click.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));
        builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        // The browser raises cancel when Escape is pressed on a modal dialog; routing it here
        // keeps CloseOnEscape in control and asks the parent to close instead of letting the state
        // drift.
        builder.AddAttribute(5, "oncancel", EventCallback.Factory.Create<EventArgs>(this, HandleCancel));
        // The browser does not close the drawer on its own; HandleCancel asks the parent.
        builder.AddEventPreventDefaultAttribute(5, "oncancel", true);
        // A null value makes Blazor omit the attribute, so non-modal drawers carry no aria-modal
        // at all.
        builder.AddAttribute(6, "aria-modal", Modal ? "true" : null);
        builder.AddMultipleAttributes(7, AdditionalAttributes);
        builder.AddElementReferenceCapture(8, value => _dialogRef = value);

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "sb-drawer__container");
        // Without stopping propagation here, every click inside the panel would bubble to the
        // dialog and close it as if the backdrop were clicked.
        builder.AddEventStopPropagationAttribute(11, "onclick", true);

        if (ShowHeader)
        {
            builder.OpenElement(12, "header");
            builder.AddAttribute(13, "class", "sb-drawer__header");
            if (Header != null)
            {
                builder.AddContent(14, Header);
            }
            else if (Title != null)
            {
                builder.OpenElement(15, "h2");
                builder.AddAttribute(16, "class", "sb-drawer__title");
                builder.AddContent(17, Title);
                builder.CloseElement();
            }

            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "sb-drawer__close-btn");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddAttribute(22, "aria-label", L["Close"].Value);
            builder.AddMarkupContent(23, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "sb-drawer__body");
        builder.AddContent(26, ChildContent);
        builder.CloseElement();

        if (Footer != null)
        {
            builder.OpenElement(27, "footer");
            builder.AddAttribute(28, "class", "sb-drawer__footer");
            builder.AddContent(29, Footer);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // Only a change against the last applied state triggers interop, so re-renders with the
        // same Open value never call show or close twice.
        if (Open != _isOpen)
        {
            // The flag is updated before awaiting so a second parameter pass arriving during the
            // JS call sees the new state and does not repeat it.
            _isOpen = Open;
            // Before the first render the element reference is empty, so OnAfterRenderAsync
            // shows the drawer then.
            if (!_hasRendered)
            {
                return;
            }

            if (Open)
            {
                await ShowAsync();
            }
            else
            {
                await HideAsync();
            }
        }
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _hasRendered = true;
            if (_isOpen)
            {
                await ShowAsync();
            }
        }
    }

    private async Task ShowAsync()
    {
        if (Modal)
        {
            await JSRuntime.InvokeVoidAsync("VelneNix.dialog.showModal", _dialogRef);
        }
        else
        {
            await JSRuntime.InvokeVoidAsync("VelneNix.dialog.show", _dialogRef);
        }
    }

    private async Task HideAsync()
    {
        await JSRuntime.InvokeVoidAsync("VelneNix.dialog.close", _dialogRef);
    }

    private async Task CloseAsync()
    {
        // The drawer never hides itself here; it only reports false and waits for the parent to
        // feed Open back, which then reaches HideAsync through OnParametersSetAsync. Once Open
        // is false, a second request (the native cancel after an Escape keydown) does nothing.
        if (_isOpen)
        {
            await OpenChanged.InvokeAsync(false);
        }
    }

    private async Task HandleBackdropClick(MouseEventArgs args)
    {
        if (CloseOnBackdropClick)
        {
            await CloseAsync();
        }
    }

    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        if (args.Key == "Escape" && CloseOnEscape)
        {
            await CloseAsync();
        }
    }

    private async Task HandleCancel()
    {
        if (CloseOnEscape)
        {
            await CloseAsync();
        }
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
    }
}
