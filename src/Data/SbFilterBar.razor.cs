/*
 * Renders a filter toolbar: an optional text search, a slot for caller-supplied filter controls, a
 * row of removable filter tags with a clear-all button, and an optional actions slot. Search text
 * and the tag list work as two-way bound parameters. Each user change reports the new value
 * through the matching Changed callback and then raises OnApply, so the parent can rerun its
 * query. Typing restarts a single timer, so only the last keystroke within SearchDebounceMs
 * reaches the parent, while the clear and remove buttons notify at once. AddFilterAsync lets a
 * parent add or replace a tag from code, but it does not raise OnApply.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace ValdeRa.VelneNix.Components.Data;

public class SbFilterBar : ComponentBase, IDisposable
{
    /// <summary>
    /// Holds the timer for the latest keystroke only. Each new keystroke replaces it, and Dispose
    /// releases it.
    /// </summary>
    private System.Timers.Timer? _debounceTimer;
    [Inject] private IStringLocalizer<Localization.VelneNixResource> L { get; set; } = default!;

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public bool ShowSearch { get; set; } = true;
    [Parameter] public int SearchDebounceMs { get; set; } = 300;
    [Parameter] public string? SearchValue { get; set; }
    [Parameter] public EventCallback<string?> SearchValueChanged { get; set; }
    [Parameter] public string? SearchPlaceholder { get; set; }
    [Parameter] public List<SbFilterTag> ActiveFilters { get; set; } = new();
    [Parameter] public EventCallback<List<SbFilterTag>> ActiveFiltersChanged { get; set; }
    [Parameter] public RenderFragment? Actions { get; set; }
    [Parameter] public EventCallback OnApply { get; set; }
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Sequence numbers stay unique across the helper methods (search 2–14, filter slot 15–17, tags
    /// 18–40, actions 41–43). This lets the renderer match elements between renders even when a
    /// conditional block is skipped.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null Class leaves just the base class followed by a trailing space.
        builder.AddAttribute(1, "class", "sb-filter-bar " + Class);

        if (ShowSearch)
        {
            RenderSearch(builder);
        }

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "sb-filter-bar__filters");
        builder.AddContent(17, ChildContent);
        builder.CloseElement();

        // The tag row, including its clear-all button, appears only while at least one tag exists.
        if (ActiveFilters.Any())
        {
            RenderActiveFilters(builder);
        }

        if (Actions != null)
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "sb-filter-bar__actions");
            builder.AddContent(43, Actions);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderSearch(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sb-filter-bar__search");

        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "type", "text");
        builder.AddAttribute(6, "class", "sb-filter-bar__search-input");
        // The value binding is one-way. Typed text reaches the parent only through OnSearchInput,
        // and the parent's updated SearchValue comes back on the next render.
        builder.AddAttribute(7, "value", SearchValue);
        builder.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
        builder.AddAttribute(9, "placeholder", SearchPlaceholder ?? L["Search_Placeholder"].Value);
        builder.CloseElement();

        // The clear button is shown only while there is search text.
        if (!string.IsNullOrEmpty(SearchValue))
        {
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "sb-filter-bar__search-clear");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
            builder.AddContent(14, "×");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderActiveFilters(RenderTreeBuilder builder)
    {
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "sb-filter-bar__active");

        // The remove lambda captures this iteration's filter, so each button removes its own tag.
        foreach (var filter in ActiveFilters)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "sb-filter-bar__tag");

            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "sb-filter-bar__tag-label");
            builder.AddContent(24, filter.Label);
            builder.AddContent(25, ":");
            builder.CloseElement();

            builder.AddMarkupContent(26, " ");

            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "sb-filter-bar__tag-value");
            builder.AddContent(29, filter.Value);
            builder.CloseElement();

            builder.AddMarkupContent(30, " ");

            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "type", "button");
            builder.AddAttribute(33, "class", "sb-filter-bar__tag-remove");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFilter(filter)));
            builder.AddContent(35, "×");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(36, "button");
        builder.AddAttribute(37, "type", "button");
        builder.AddAttribute(38, "class", "sb-filter-bar__clear-all");
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAllFilters));
        builder.AddContent(40, L["ClearAll"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Captures the text as of this keystroke and schedules its delivery after SearchDebounceMs of
    /// quiet.
    /// </summary>
    private void OnSearchInput(ChangeEventArgs e)
    {
        var value = e.Value?.ToString();
        
        // Dropping the previous timer cancels delivery of earlier text. For example, typing "a"
        // then "b" within 300 ms disposes the timer for "a", so only "ab" is sent, 300 ms after
        // the last key.
        _debounceTimer?.Stop();
        _debounceTimer?.Dispose();
        
        // The System.Timers.Timer constructor throws ArgumentException for an interval of zero or
        // less, so SearchDebounceMs must be positive.
        _debounceTimer = new System.Timers.Timer(SearchDebounceMs);
        _debounceTimer.Elapsed += async (s, args) =>
        {
            // System.Timers.Timer repeats by default, so it is stopped here to fire only once. The
            // sender is stopped, not the field, which a later keystroke may already hold.
            ((System.Timers.Timer)s!).Stop();
            // Elapsed runs on a thread-pool thread. InvokeAsync moves the callbacks onto the
            // renderer's dispatcher, which component callbacks and re-rendering require.
            await InvokeAsync(async () =>
            {
                await SearchValueChanged.InvokeAsync(value);
                await OnApply.InvokeAsync();
            });
        };
        _debounceTimer.Start();
    }

    /// <summary>
    /// Sends null rather than an empty string as the cleared search value.
    /// </summary>
    private async Task ClearSearch()
    {
        await SearchValueChanged.InvokeAsync(null);
        await OnApply.InvokeAsync();
    }

    private async Task RemoveFilter(SbFilterTag filter)
    {
        // Removes the first entry that List.Remove finds equal to the tag. The same list instance
        // is then passed back to the parent.
        ActiveFilters.Remove(filter);
        await ActiveFiltersChanged.InvokeAsync(ActiveFilters);
        await OnApply.InvokeAsync();
    }

    private async Task ClearAllFilters()
    {
        // Clears the tags and the search text together, then raises OnApply once for both changes.
        ActiveFilters.Clear();
        await ActiveFiltersChanged.InvokeAsync(ActiveFilters);
        await SearchValueChanged.InvokeAsync(null);
        await OnApply.InvokeAsync();
    }

    /// <summary>
    /// Adds a filter tag.
    /// </summary>
    public async Task AddFilterAsync(string label, string value, string? key = null)
    {
        // The key defaults to the label. For example, AddFilterAsync("Status", "Open") followed by
        // AddFilterAsync("Status", "Closed") leaves the single tag "Status: Closed".
        var filter = new SbFilterTag
        {
            Label = label,
            Value = value,
            Key = key ?? label
        };
        
        // Remove existing filter with same key
        ActiveFilters.RemoveAll(f => f.Key == filter.Key);
        // A replaced tag is appended at the end, so it moves to the end of the row.
        ActiveFilters.Add(filter);
        
        await ActiveFiltersChanged.InvokeAsync(ActiveFilters);
    }

    /// <summary>
    /// Stops a pending search so it does not fire after the bar is gone.
    /// </summary>
    public void Dispose()
    {
        _debounceTimer?.Dispose();
    }
}
