using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Overlays;

/// <summary>
/// Native dialog component aligned with the other VelneNix controls.
/// </summary>
public class SbDialog : ComponentBase, IAsyncDisposable
{
    [Inject]
    private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
    /// <summary>
    /// Each instance gets its own id, so aria-labelledby points at its own title when several
    /// dialogs are on the page.
    /// </summary>
    private readonly string _titleId = $"sb-dialog-title-{Guid.NewGuid():N}";
    private ElementReference _dialogRef;
    private bool _isOpen;
    private bool _hasRendered;
    /// <summary>
    /// Set when an open or close request arrives before the first render. At that point _dialogRef
    /// is not yet valid, so the request is replayed in OnAfterRenderAsync.
    /// </summary>
    private bool _pendingOpenSync;
    /// <summary>
    /// Set when this component closes the dialog itself, so the native close event that follows is
    /// not reported a second time.
    /// </summary>
    private bool _suppressNextNativeClose;

    /// <summary>
    /// Gets or sets whether the dialog is open.
    /// </summary>
    [Parameter]
    public bool Open { get; set; }

    /// <summary>
    /// Occurs when the dialog open state changes.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>
    /// Gets or sets the dialog title.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Gets or sets the dialog header content.
    /// </summary>
    [Parameter]
    public RenderFragment? Header { get; set; }

    /// <summary>
    /// Gets or sets the dialog footer content.
    /// </summary>
    [Parameter]
    public RenderFragment? Footer { get; set; }

    /// <summary>
    /// Gets or sets the dialog size.
    /// </summary>
    [Parameter]
    public SbDialogSize Size { get; set; } = SbDialogSize.Md;

    /// <summary>
    /// Gets or sets the dialog width override.
    /// </summary>
    [Parameter]
    public string? Width { get; set; }

    /// <summary>
    /// Gets or sets the dialog max-width override.
    /// </summary>
    [Parameter]
    public string? MaxWidth { get; set; }

    /// <summary>
    /// Gets or sets the dialog height override.
    /// </summary>
    [Parameter]
    public string? Height { get; set; }

    /// <summary>
    /// Gets or sets the dialog max-height override.
    /// </summary>
    [Parameter]
    public string? MaxHeight { get; set; }

    /// <summary>
    /// Gets or sets the dialog content.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets whether clicking outside the panel closes the dialog.
    /// </summary>
    [Parameter]
    public bool CloseOnBackdropClick { get; set; }

    /// <summary>
    /// Gets or sets whether the escape key closes the dialog.
    /// </summary>
    [Parameter]
    public bool CloseOnEscape { get; set; } = true;

    /// <summary>
    /// Gets or sets whether to show the close button.
    /// </summary>
    [Parameter]
    public bool ShowCloseButton { get; set; } = true;

    /// <summary>
    /// Optional callback when the close button is clicked.
    /// Use this when your parent component controls dialog visibility.
    /// </summary>
    [Parameter]
    public EventCallback OnCloseButtonClick { get; set; }

    /// <summary>
    /// Occurs when the dialog closes.
    /// </summary>
    [Parameter]
    public EventCallback<SbDialogCloseReason> OnClose { get; set; }

    /// <summary>
    /// Gets or sets whether nested dropdown panels can visually overflow the dialog bounds.
    /// This is useful for popup-based dropdowns that are not rendered inline.
    /// </summary>
    [Parameter]
    public bool AllowDropdownOverflow { get; set; }

    /// <summary>
    /// Gets or sets the additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets the inline styles.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Gets any additional HTML attributes applied to the root native dialog element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Showing the close button alone is enough to render the header, even when there is no title
    /// or header content.
    /// </summary>
    private bool ShowHeader => Header != null || Title != null || ShowCloseButton;

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", EffectiveStyle);
        builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddAttribute(4, "oncancel", EventCallback.Factory.Create<EventArgs>(this, HandleCancel));
        // Prevents the browser from closing the dialog on its own when Escape is pressed. Closing
        // then goes through HandleCancel, which respects CloseOnEscape.
        builder.AddEventPreventDefaultAttribute(5, "oncancel", true);
        builder.AddAttribute(6, "onclose", EventCallback.Factory.Create<EventArgs>(this, HandleNativeClose));
        // Clicks inside the panel are stopped at the container, so a click reaching the dialog
        // itself landed on the backdrop.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));
        // A null value leaves out the attribute, so a custom Header without a Title does not point
        // at a missing id.
        builder.AddAttribute(7, "aria-labelledby", Title != null ? _titleId : null);
        builder.AddAttribute(8, "aria-modal", "true");
        // The dimension keys are removed here because they are applied through the style attribute
        // instead of as raw attributes.
        builder.AddMultipleAttributes(9, FilteredAttributes);
        builder.AddElementReferenceCapture(10, value => _dialogRef = value);

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "sb-dialog__container");
        // Stops clicks inside the panel from bubbling to the dialog element.
        builder.AddEventStopPropagationAttribute(13, "onclick", true);

        // Header
        if (ShowHeader)
        {
            builder.OpenElement(14, "header");
            builder.AddAttribute(15, "class", "sb-dialog__header");
            if (Header != null)
            {
                builder.AddContent(16, Header);
            }
            else if (Title != null)
            {
                builder.OpenElement(17, "h2");
                builder.AddAttribute(18, "id", _titleId);
                builder.AddAttribute(19, "class", "sb-dialog__title");
                builder.AddContent(20, Title);
                builder.CloseElement();
            }

            if (ShowCloseButton)
            {
                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "type", "button");
                builder.AddAttribute(23, "class", "sb-dialog__close-btn");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCloseButtonClick));
                builder.AddAttribute(25, "aria-label", L["Close"].Value);
                builder.AddMarkupContent(26, "<span aria-hidden=\"true\">×</span>");
                builder.CloseElement();
            }

            builder.CloseElement(); // header
        }

        // Body
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "sb-dialog__body");
        builder.AddContent(29, ChildContent);
        builder.CloseElement();

        // Footer
        if (Footer != null)
        {
            builder.OpenElement(30, "footer");
            builder.AddAttribute(31, "class", "sb-dialog__footer");
            builder.AddContent(32, Footer);
            builder.CloseElement();
        }

        builder.CloseElement(); // .sb-dialog__container
        builder.CloseElement(); // dialog
    }

    /// <summary>
    /// An explicit parameter takes priority. Otherwise the first non-blank string among the
    /// attribute keys, checked in order, is used. Values that are not strings are ignored. For
    /// example, Width "  40rem " gives "40rem".
    /// </summary>
    private static string? GetDimensionValue(string? parameterValue, Dictionary<string, object>? attrs, params string[] keys)
    {
        if (!string.IsNullOrWhiteSpace(parameterValue))
        {
            return parameterValue.Trim();
        }

        if (attrs == null)
        {
            return null;
        }

        foreach (var key in keys)
        {
            if (attrs.TryGetValue(key, out var value) && value is string stringValue && !string.IsNullOrWhiteSpace(stringValue))
            {
                return stringValue.Trim();
            }
        }

        return null;
    }

    private bool HasDimensionOverrides
    {
        get
        {
            // Any override found here removes the size modifier class in CssClass, so the explicit
            // dimensions replace the preset size instead of competing with it.
            var width = GetDimensionValue(Width, AdditionalAttributes, "Width", "width");
            var maxWidth = GetDimensionValue(MaxWidth, AdditionalAttributes, "MaxWidth", "max-width", "maxwidth");
            var height = GetDimensionValue(Height, AdditionalAttributes, "Height", "height");
            var maxHeight = GetDimensionValue(MaxHeight, AdditionalAttributes, "MaxHeight", "max-height", "maxheight");

            return width != null || maxWidth != null || height != null || maxHeight != null;
        }
    }

    private IReadOnlyDictionary<string, object>? FilteredAttributes
    {
        get
        {
            if (AdditionalAttributes == null || AdditionalAttributes.Count == 0)
            {
                return AdditionalAttributes;
            }

            // The comparison ignores case, so keys such as "Width" or "MAX-WIDTH" are also
            // removed. GetDimensionValue only reads the exact key spellings listed there.
            var dimensionAttributeKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "width",
                "maxwidth",
                "max-width",
                "height",
                "maxheight",
                "max-height",
            };

            var filtered = new Dictionary<string, object>(AdditionalAttributes);

            foreach (var key in AdditionalAttributes.Keys)
            {
                if (dimensionAttributeKeys.Contains(key))
                {
                    filtered.Remove(key);
                }
            }

            // Returns the original dictionary when nothing was removed, which avoids handing the
            // renderer a new object when nothing changed.
            return filtered.Count == AdditionalAttributes.Count ? AdditionalAttributes : filtered;
        }
    }

    private string EffectiveStyle
    {
        get
        {
            var styleParts = new List<string>();
            var width = GetDimensionValue(Width, AdditionalAttributes, "Width", "width");
            if (width != null)
            {
                styleParts.Add($"width: {width}");
            }

            var maxWidth = GetDimensionValue(MaxWidth, AdditionalAttributes, "MaxWidth", "max-width", "maxwidth");
            if (maxWidth != null)
            {
                styleParts.Add($"max-width: {maxWidth}");
            }

            var height = GetDimensionValue(Height, AdditionalAttributes, "Height", "height");
            if (height != null)
            {
                styleParts.Add($"height: {height}");
            }

            var maxHeight = GetDimensionValue(MaxHeight, AdditionalAttributes, "MaxHeight", "max-height", "maxheight");
            if (maxHeight != null)
            {
                styleParts.Add($"max-height: {maxHeight}");
            }

            if (!string.IsNullOrWhiteSpace(Style))
            {
                // User Style comes last, so its declarations win over the generated dimensions.
                // For example, Width "40rem" and Style "width: 50%" give "width: 40rem; width:
                // 50%".
                styleParts.Add(Style.Trim());
            }

            return styleParts.Count > 0 ? string.Join("; ", styleParts) : string.Empty;
        }
    }

    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-dialog" };
            if (!HasDimensionOverrides)
            {
                // For example, Md gives "sb-dialog--md".
                classes.Add($"sb-dialog--{Size.ToString().ToLowerInvariant()}");
            }

            if (AllowDropdownOverflow)
            {
                classes.Add("sb-dialog--allow-dropdown-overflow");
            }

            if (!string.IsNullOrWhiteSpace(Class))
            {
                classes.Add(Class);
            }

            return string.Join(" ", classes);
        }
    }

    /// <inheritdoc/>
    protected override async Task OnParametersSetAsync()
    {
        // Acts only on a real change, so each re-render with the same Open value does not call
        // into the page scripts again.
        if (Open != _isOpen)
        {
            _isOpen = Open;
            await SyncNativeOpenStateAsync();
        }
    }

    /// <inheritdoc/>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This is set before the pending sync runs, so SyncNativeOpenStateAsync no longer defers
        // and the request is carried out now.
        _hasRendered = true;

        if (_pendingOpenSync)
        {
            await SyncNativeOpenStateAsync();
        }
    }

    private async Task ShowAsync()
    {
        await JSRuntime.InvokeVoidAsync("VelneNix.dialog.showModal", _dialogRef);
    }

    private async Task HideAsync()
    {
        await JSRuntime.InvokeVoidAsync("VelneNix.dialog.close", _dialogRef);
    }

    private async Task SyncNativeOpenStateAsync()
    {
        // Before the first render, the dialog element reference is still empty, so script calls
        // are postponed.
        if (!_hasRendered)
        {
            _pendingOpenSync = true;
            return;
        }

        _pendingOpenSync = false;

        if (_isOpen)
        {
            await ShowAsync();
        }
        else
        {
            await HideAsync();
        }
    }

    private async Task HandleCloseButtonClick()
    {
        if (OnCloseButtonClick.HasDelegate)
        {
            await OnCloseButtonClick.InvokeAsync();
        }

        // The close happens even when OnCloseButtonClick is handled. The parent callback runs
        // first.
        await CloseAsync(SbDialogCloseReason.CloseButton);
    }

    private async Task HandleBackdropClick()
    {
        if (CloseOnBackdropClick)
        {
            await CloseAsync(SbDialogCloseReason.Backdrop);
        }
    }

    private async Task CloseAsync(SbDialogCloseReason reason)
    {
        // One Escape press raises both keydown and the native cancel; closing an already closed
        // dialog does nothing, so OnClose and OpenChanged are raised once.
        if (!_isOpen)
        {
            return;
        }

        // Must be set before the script call, because closing the native element raises onclose.
        // HandleNativeClose consumes this flag and does not report the close again.
        _suppressNextNativeClose = true;
        _isOpen = false;

        await SyncNativeOpenStateAsync();
        await OnClose.InvokeAsync(reason);
        // OpenChanged is raised after OnClose, so a two-way binding on Open is updated last. The
        // next parameter set then sees Open equal to _isOpen and does nothing.
        await OpenChanged.InvokeAsync(false);
    }

    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        if (args.Key == "Escape" && CloseOnEscape)
        {
            await CloseAsync(SbDialogCloseReason.Escape);
        }
    }

    private async Task HandleCancel()
    {
        if (CloseOnEscape)
        {
            await CloseAsync(SbDialogCloseReason.Escape);
        }
    }

    private async Task HandleNativeClose()
    {
        if (_suppressNextNativeClose)
        {
            _suppressNextNativeClose = false;
            return;
        }

        // Ignores close events for a dialog that this component already considers closed.
        if (!_isOpen)
        {
            return;
        }

        _isOpen = false;
        // A native close that this component did not start, such as one from a form with method
        // "dialog", is reported as CloseButton.
        await OnClose.InvokeAsync(SbDialogCloseReason.CloseButton);
        await OpenChanged.InvokeAsync(false);
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
    }
}
