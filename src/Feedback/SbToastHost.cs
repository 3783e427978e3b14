using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValdeRa.VelneNix.Components;

namespace ValdeRa.VelneNix.Components.Feedback;

/// <summary>
/// Toast notification host component that displays messages with auto-dismiss functionality.
/// </summary>
public class SbToastHost : ComponentBase, IDisposable
{
    /// <summary>
    /// Toasts are kept oldest first, so index 0 is always the one evicted when the limit is
    /// reached.
    /// </summary>
    private List<ToastItem> _toasts = new();
    /// <summary>
    /// Ids only grow, so a pending auto-dismiss for an evicted or cleared toast never matches a
    /// newer toast.
    /// </summary>
    private int _nextId = 0;

    /// <summary>
    /// Gets or sets the position of toasts on the screen.
    /// </summary>
    [Parameter]
    public SbToastPosition Position { get; set; } = SbToastPosition.TopRight;

    /// <summary>
    /// Gets or sets the default duration in milliseconds before a toast auto-dismisses.
    /// </summary>
    [Parameter]
    public int DefaultDuration { get; set; } = 5000;

    /// <summary>
    /// Gets or sets the maximum number of toasts displayed simultaneously.
    /// </summary>
    [Parameter]
    public int MaxToasts { get; set; } = 5;

    /// <summary>
    /// Gets or sets additional CSS class to apply to the toast container.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Class is appended as is; when it is null the attribute ends with a trailing space, which
        // browsers ignore.
        builder.AddAttribute(1, "class", $"sb-toast-host sb-toast-host--{GetPositionClass()} {Class}");

        foreach (var toast in _toasts)
        {
            builder.OpenElement(2, "div");
            // The leaving modifier is set for the animation window in RemoveToast before the item
            // is dropped from the list.
            builder.AddAttribute(3, "class", $"sb-toast-host__item {(toast.IsLeaving ? "sb-toast-host__item--leaving" : "sb-toast-host__item--entering")}");
            builder.OpenComponent<SbToast>(4);
            builder.AddComponentParameter(5, "Title", toast.Title);
            builder.AddComponentParameter(6, "Message", toast.Message);
            builder.AddComponentParameter(7, "Severity", toast.Severity);
            builder.AddComponentParameter(8, "ShowCloseButton", true);
            // The lambda captures this toast's id rather than its index, so closing still targets
            // the right toast after earlier ones are removed.
            builder.AddComponentParameter(9, "OnClose", EventCallback.Factory.Create(this, () => RemoveToast(toast.Id)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string GetPositionClass()
    {
        // Any unmapped position falls back to the top-right class, matching the parameter's
        // default.
        return Position switch
        {
            SbToastPosition.TopLeft => "top-left",
            SbToastPosition.TopCenter => "top-center",
            SbToastPosition.TopRight => "top-right",
            SbToastPosition.BottomLeft => "bottom-left",
            SbToastPosition.BottomCenter => "bottom-center",
            SbToastPosition.BottomRight => "bottom-right",
            _ => "top-right"
        };
    }

    /// <summary>
    /// Shows a toast notification with the specified parameters.
    /// </summary>
    /// <param name="message">The message text displayed in the toast.</param>
    /// <param name="severity">The semantic severity level determining styling and icon.</param>
    /// <param name="title">Optional title text displayed in the toast.</param>
    /// <param name="duration">Optional auto-dismiss duration in milliseconds (null uses DefaultDuration).</param>
    /// <returns>A task that completes when the toast has been added.</returns>
    public async Task ShowAsync(string message, SbToastSeverity severity = SbToastSeverity.Info, string? title = null, int? duration = null)
    {
        // A duration of zero or less keeps the toast until it is closed or evicted; null takes
        // DefaultDuration at the moment of the call.
        var toast = new ToastItem
        {
            Id = _nextId++,
            Message = message,
            Title = title,
            Severity = severity,
            Duration = duration ?? DefaultDuration
        };

        // Enforce max toasts limit
        while (_toasts.Count > 0 && _toasts.Count >= MaxToasts)
        {
            // Eviction skips the leaving animation and removes the oldest toast at once. If
            // MaxToasts is zero or negative, the list is emptied and the new toast is still added,
            // so one toast always shows.
            _toasts.RemoveAt(0);
        }

        _toasts.Add(toast);
        StateHasChanged();

        // Setup auto-dismiss if duration is greater than 0
        if (toast.Duration > 0)
        {
            // The delay runs off the render thread and is not awaited, so ShowAsync returns right
            // after the toast is added. Removal is marshalled back through InvokeAsync because the
            // list and StateHasChanged belong to the renderer's context.
            _ = Task.Run(async () =>
            {
                await Task.Delay(toast.Duration);
                // If the toast was already closed, evicted or cleared, the id is not found and
                // this does nothing.
                await InvokeAsync(() => RemoveToast(toast.Id));
            });
        }
    }

    /// <summary>
    /// Shows an informational toast notification.
    /// </summary>
    /// <param name="message">The message text displayed in the toast.</param>
    /// <param name="title">Optional title text displayed in the toast.</param>
    /// <returns>A task that completes when the toast has been added.</returns>
    public Task ShowInfoAsync(string message, string? title = null)
    {
        return ShowAsync(message, SbToastSeverity.Info, title);
    }

    /// <summary>
    /// Shows a success toast notification.
    /// </summary>
    /// <param name="message">The message text displayed in the toast.</param>
    /// <param name="title">Optional title text displayed in the toast.</param>
    /// <returns>A task that completes when the toast has been added.</returns>
    public Task ShowSuccessAsync(string message, string? title = null)
    {
        return ShowAsync(message, SbToastSeverity.Success, title);
    }

    /// <summary>
    /// Shows a warning toast notification.
    /// </summary>
    /// <param name="message">The message text displayed in the toast.</param>
    /// <param name="title">Optional title text displayed in the toast.</param>
    /// <returns>A task that completes when the toast has been added.</returns>
    public Task ShowWarningAsync(string message, string? title = null)
    {
        return ShowAsync(message, SbToastSeverity.Warning, title);
    }

    /// <summary>
    /// Shows an error toast notification.
    /// </summary>
    /// <param name="message">The message text displayed in the toast.</param>
    /// <param name="title">Optional title text displayed in the toast.</param>
    /// <returns>A task that completes when the toast has been added.</returns>
    public Task ShowErrorAsync(string message, string? title = null)
    {
        return ShowAsync(message, SbToastSeverity.Error, title);
    }

    /// <summary>
    /// Removal takes two renders. The first marks the toast as leaving so the CSS animation plays,
    /// and the second drops it after 300 ms. A second call during that window finds the same item
    /// and repeats the sequence, which is harmless because List.Remove ignores a missing item.
    /// </summary>
    private async Task RemoveToast(int id)
    {
        var toast = _toasts.FirstOrDefault(t => t.Id == id);
        if (toast != null)
        {
            toast.IsLeaving = true;
            StateHasChanged();
            // This wait must match the length of the leaving animation in the stylesheet, or the
            // item disappears early or lingers.
            await Task.Delay(300); // Animation duration
            _toasts.Remove(toast);
            StateHasChanged();
        }
    }

    /// <summary>
    /// Clears all toast notifications immediately.
    /// </summary>
    public void Clear()
    {
        // Clearing skips the leaving animation. Pending removals then find nothing and do nothing.
        _toasts.Clear();
        StateHasChanged();
    }

    public void Dispose()
    {
        // Auto-dismiss tasks are not cancelled here. They can still call InvokeAsync after
        // disposal, but they find an empty list.
        _toasts.Clear();
    }

    private class ToastItem
    {
        public int Id { get; set; }
        public string Message { get; set; } = "";
        public string? Title { get; set; }
        public SbToastSeverity Severity { get; set; }
        public int Duration { get; set; }
        public bool IsLeaving { get; set; }
    }
}
