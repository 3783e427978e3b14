using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Overlays;

/// <summary>
/// Confirmation dialog component.
/// </summary>
public class SbConfirmDialog : ComponentBase
{
    [Inject]
    private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

    /// <summary>
    /// Gets or sets the dialog title.
    /// </summary>
    [Parameter]
    public string Title { get; set; } = "Confirm";

    /// <summary>
    /// Gets or sets the message body.
    /// </summary>
    [Parameter]
    public string? Message { get; set; }

    /// <summary>
    /// Gets or sets the content fragment.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets the icon content. If null, uses default icon based on variant.
    /// </summary>
    [Parameter]
    public RenderFragment? Icon { get; set; }

    /// <summary>
    /// Gets or sets the dialog variant.
    /// </summary>
    [Parameter]
    public SbConfirmDialogVariant Variant { get; set; }

    /// <summary>
    /// Gets or sets the text for the confirm button.
    /// </summary>
    [Parameter]
    public string? ConfirmText { get; set; }

    /// <summary>
    /// Gets or sets the text for the cancel button.
    /// </summary>
    [Parameter]
    public string? CancelText { get; set; }

    /// <summary>
    /// Gets or sets whether to show the cancel button.
    /// </summary>
    [Parameter]
    public bool ShowCancelButton { get; set; } = true;

    /// <summary>
    /// Gets or sets whether clicking overlay closes the dialog.
    /// </summary>
    [Parameter]
    public bool CloseOnOverlayClick { get; set; } = true;

    /// <summary>
    /// Gets or sets the event callback when confirmed.
    /// </summary>
    [Parameter]
    public EventCallback OnConfirm { get; set; }

    /// <summary>
    /// Gets or sets the event callback when cancelled.
    /// </summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Gets or sets the additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Only BuildRenderTree reads this flag, so the dialog appears or disappears only on the next
    /// render.
    /// </summary>
    private bool _isOpen;
    /// <summary>
    /// Set only by ShowAsync. Show leaves any earlier source in place, so a later Confirm or Cancel
    /// can still complete a task returned by a previous ShowAsync call.
    /// </summary>
    private TaskCompletionSource<bool>? _tcs;

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_isOpen)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sb-confirm-dialog-overlay");
            // Any click that reaches the overlay is treated as a request to cancel. OnOverlayClick
            // decides whether to act, based on CloseOnOverlayClick.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOverlayClick));

            builder.OpenElement(3, "div");
            // The variant name is lower-cased into a modifier class, for example Danger gives
            // "sb-confirm-dialog--danger". Renaming an enum member therefore changes the CSS
            // class.
            builder.AddAttribute(4, "class", $"sb-confirm-dialog sb-confirm-dialog--{this.Variant.ToString().ToLower()} {this.Class}");
            // Stops clicks inside the panel from bubbling to the overlay handler. Without this,
            // any click in the dialog body would cancel it.
            builder.AddEventStopPropagationAttribute(5, "onclick", true);
            builder.AddAttribute(6, "role", "alertdialog");
            builder.AddAttribute(7, "aria-modal", "true");

            // Icon
            if (this.Icon != null)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", $"sb-confirm-dialog__icon sb-confirm-dialog__icon--{this.Variant.ToString().ToLower()}");
                builder.AddContent(10, this.Icon);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", $"sb-confirm-dialog__icon sb-confirm-dialog__icon--{this.Variant.ToString().ToLower()}");
                // The default icon and the confirm button take their name and color from the same
                // Variant, so they always match.
                builder.OpenComponent<SbIcon>(13);
                builder.AddComponentParameter(14, "Name", GetDefaultIconName());
                builder.AddComponentParameter(15, "Size", SbSize.Lg);
                builder.AddComponentParameter(16, "Color", GetConfirmButtonColor());
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Content
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "sb-confirm-dialog__content");

            // Title
            builder.OpenElement(19, "h3");
            builder.AddAttribute(20, "class", "sb-confirm-dialog__title");
            builder.AddContent(21, this.Title);
            builder.CloseElement();

            // Message
            if (!string.IsNullOrEmpty(this.Message))
            {
                builder.OpenElement(22, "p");
                builder.AddAttribute(23, "class", "sb-confirm-dialog__message");
                builder.AddContent(24, this.Message);
                builder.CloseElement();
            }

            // Body content
            if (this.ChildContent != null)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "sb-confirm-dialog__body");
                builder.AddContent(27, this.ChildContent);
                builder.CloseElement();
            }

            builder.CloseElement(); // .sb-confirm-dialog__content
            // Adds only whitespace between the content and actions blocks, giving the same spacing
            // that markup would produce.
            builder.AddMarkupContent(28, "\n            \n            ");

            // Actions
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "sb-confirm-dialog__actions");
            if (this.ShowCancelButton)
            {
                builder.OpenComponent<SbButton>(31);
                builder.AddComponentParameter(32, "Variant", SbButtonVariant.Ghost);
                builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                builder.AddAttribute(34, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    // A CancelText of null falls back to the localized "Cancel". An empty string
                    // is shown as-is.
                    childBuilder.AddContent(35, this.CancelText ?? this.L["Cancel"]);
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<SbButton>(36);
            builder.AddComponentParameter(37, "Variant", SbButtonVariant.Solid);
            builder.AddComponentParameter(38, "Color", this.GetConfirmButtonColor());
            builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(childBuilder =>
            {
                // A ConfirmText of null falls back to the localized "Confirm". An empty string is
                // shown as-is.
                childBuilder.AddContent(41, this.ConfirmText ?? this.L["Confirm"]);
            }));
            builder.CloseComponent();
            builder.CloseElement(); // .sb-confirm-dialog__actions

            builder.CloseElement(); // .sb-confirm-dialog
            builder.CloseElement(); // overlay
        }
    }

    /// <summary>
    /// Any variant not listed here, including the default value, falls back to the help icon.
    /// </summary>
    private string GetDefaultIconName() => this.Variant switch
    {
        SbConfirmDialogVariant.Danger => "error",
        SbConfirmDialogVariant.Warning => "warning",
        SbConfirmDialogVariant.Info => "info",
        _ => "help-circle",
    };

    /// <summary>
    /// Any variant not listed here falls back to Primary. The default icon also uses this color.
    /// </summary>
    private SbColor GetConfirmButtonColor() => this.Variant switch
    {
        SbConfirmDialogVariant.Danger => SbColor.Danger,
        SbConfirmDialogVariant.Warning => SbColor.Warning,
        SbConfirmDialogVariant.Info => SbColor.Info,
        _ => SbColor.Primary,
    };

    /// <summary>
    /// Shows the confirm dialog.
    /// </summary>
    /// <returns>True if confirmed, false if cancelled.</returns>
    public Task<bool> ShowAsync()
    {
        // A new source is created on every call; a task from an earlier call that is still pending
        // is answered false, as a cancel would.
        _tcs?.TrySetResult(false);
        _tcs = new TaskCompletionSource<bool>();
        _isOpen = true;
        StateHasChanged();
        return _tcs.Task;
    }

    /// <summary>
    /// Shows the confirm dialog (void, no confirmation handling).
    /// </summary>
    public void Show()
    {
        _isOpen = true;
        StateHasChanged();
    }

    /// <summary>
    /// Closes the confirm dialog; a pending ShowAsync answers false.
    /// </summary>
    public void Close()
    {
        _isOpen = false;
        _tcs?.TrySetResult(false);
        StateHasChanged();
    }

    /// <summary>
    /// The result is set before the callback is awaited, so a caller awaiting ShowAsync resumes
    /// even if OnConfirm is slow or throws. TrySetResult ignores the call if the task has already
    /// been completed.
    /// </summary>
    private async Task Confirm()
    {
        // No explicit StateHasChanged is needed here. The event callback created for this
        // component triggers a re-render after the handler.
        _isOpen = false;
        _tcs?.TrySetResult(true);
        await OnConfirm.InvokeAsync();
    }

    /// <summary>
    /// Cancel mirrors Confirm. Clicking the cancel button and clicking the overlay both lead here,
    /// and both produce false.
    /// </summary>
    private async Task Cancel()
    {
        _isOpen = false;
        _tcs?.TrySetResult(false);
        await OnCancel.InvokeAsync();
    }

    private async Task OnOverlayClick()
    {
        // When this is false, clicks on the overlay do nothing. The dialog can then be closed only
        // by a button or by Close.
        if (this.CloseOnOverlayClick)
        {
            await this.Cancel();
        }
    }
}
