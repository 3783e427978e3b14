/*
 * A Blazor input that narrows a list as the user types and shows the matches in a dropdown. The
 * list comes either from a caller-supplied async search or from a case-insensitive substring match
 * over a fixed item list. Keystrokes go to OnSearchInput, which restarts a debounce timer and then
 * calls PerformSearch. PerformSearch fills the result list, registers a JavaScript click-away
 * listener when the dropdown first opens, and asks JavaScript whether to flip the dropdown upward.
 * Choosing an item or clearing reports through ValueChanged, and the click-away callback and
 * Dispose share the object reference and anchor element.
 */
using System.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Forms;

public class SbAutocomplete<TItem> : ComponentBase, IDisposable
{
    [Inject]
    private IStringLocalizer<VelneNixResource> L { get; set; } = default!;
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Parameter]
    public TItem? Value { get; set; }
    [Parameter]
    public EventCallback<TItem?> ValueChanged { get; set; }
    [Parameter]
    public IEnumerable<TItem>? Items { get; set; }
    [Parameter]
    public Func<string, Task<IEnumerable<TItem>>>? SearchFunc { get; set; }
    [Parameter]
    public Func<TItem, string> TextField { get; set; } = item => item?.ToString() ?? string.Empty;
    [Parameter]
    public Func<TItem, object> ValueField { get; set; } = item => item!;
    [Parameter]
    public string? Placeholder { get; set; }
    /// <summary>
    /// Shorter input empties the results and closes the dropdown without searching; OnFocus uses
    /// the same threshold.
    /// </summary>
    [Parameter]
    public int MinLength { get; set; } = 1;
    [Parameter]
    public bool Disabled { get; set; }
    [Parameter]
    public bool Clearable { get; set; } = true;
    [Parameter]
    public string? Id { get; set; }
    [Parameter]
    public string? Label { get; set; }
    [Parameter]
    public bool Required { get; set; }
    /// <summary>
    /// Zero or negative runs a search immediately on every keystroke, with no timer.
    /// </summary>
    [Parameter]
    public int DebounceMs { get; set; } = 300;
    /// <summary>
    /// Both sources are trimmed to this count with Take, keeping their original order.
    /// </summary>
    [Parameter]
    public int MaxResults { get; set; } = 10;
    [Parameter]
    public RenderFragment<TItem>? ItemTemplate { get; set; }
    [Parameter]
    public RenderFragment? NoResultsTemplate { get; set; }
    [Parameter]
    public string? Class { get; set; }
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Overwritten with the value's display text on every parameter set while Value is non-null,
    /// and on selection.
    /// </summary>
    private string _searchText = "";
    private List<TItem> _filteredItems = new();
    /// <summary>
    /// -1 means no option is highlighted; every keystroke resets it.
    /// </summary>
    private int _highlightedIndex = -1;
    /// <summary>
    /// The outer div, passed to JavaScript both for click-away detection and for measuring whether
    /// the dropdown should flip.
    /// </summary>
    private ElementReference _anchorRef;
    /// <summary>
    /// Created lazily on the first open and then reused; a non-null reference tells Dispose that a
    /// listener may still be registered.
    /// </summary>
    private DotNetObjectReference<SbAutocomplete<TItem>>? _dotNetRef;
    private bool _isOpen;
    private bool _isLoading;
    private System.Timers.Timer? _debounceTimer;
    private bool _shouldFlip;

    private bool HasValue => Value != null;
    private string DropdownClass => _shouldFlip
        ? "sb-autocomplete__dropdown sb-autocomplete__dropdown--flip-up"
        : "sb-autocomplete__dropdown";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"sb-autocomplete {Class}");
        builder.AddAttribute(2, "style", Style);
        // The captured reference is filled in after rendering, so JavaScript calls always use the
        // element from the latest render.
        builder.AddElementReferenceCapture(3, element => _anchorRef = element);

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "sb-autocomplete__label");
            builder.AddAttribute(6, "for", Id);
            builder.AddContent(7, Label);
            if (Required)
            {
                builder.AddMarkupContent(8, "<span class=\"sb-autocomplete__required\" aria-hidden=\"true\">*</span>");
            }
            builder.CloseElement();
        }

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "sb-autocomplete__input-wrapper");

        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "type", "text");
        builder.AddAttribute(13, "class", "sb-autocomplete__input");
        builder.AddAttribute(14, "value", _searchText);
        builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
        builder.AddAttribute(16, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocus));
        builder.AddAttribute(17, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(18, "placeholder", Placeholder ?? L["Search_Placeholder"].Value);
        builder.AddAttribute(19, "disabled", Disabled);
        builder.AddAttribute(20, "autocomplete", "off");
        builder.CloseElement();

        // While a search runs, the spinner takes the place of the clear button.
        if (_isLoading)
        {
            builder.AddMarkupContent(21, "<span class=\"sb-autocomplete__spinner\"></span>");
        }
        else if (Clearable && HasValue)
        {
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "sb-autocomplete__clear");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            builder.AddAttribute(26, "aria-label", L["Clear"].Value);
            builder.OpenComponent<SbIcon>(27);
            builder.AddComponentParameter(28, "Name", "x");
            builder.AddComponentParameter(29, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "sb-autocomplete__icon");
        builder.OpenComponent<SbIcon>(32);
        builder.AddComponentParameter(33, "Name", "chevron-down");
        builder.AddComponentParameter(34, "Size", SbSize.Sm);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // The no-results panel also needs non-empty search text, so an open dropdown with empty
        // text and no results renders nothing.
        if (_isOpen && _filteredItems.Any())
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", DropdownClass);

            // Options carry no key, so between renders the renderer matches option buttons by
            // position, and sequence numbers 37 to 42 repeat for each item.
            foreach (var (item, index) in _filteredItems.Select((item, i) => (item, i)))
            {
                var isHighlighted = index == _highlightedIndex;
                var highlightedClass = isHighlighted ? "sb-autocomplete__option--highlighted" : "";
                var selectedClass = IsSelected(item) ? "sb-autocomplete__option--selected" : "";

                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "type", "button");
                builder.AddAttribute(39, "class", $"sb-autocomplete__option {highlightedClass} {selectedClass}");
                // Each lambda captures its own loop item, so every button selects the item it
                // shows.
                builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectItem(item)));
                if (ItemTemplate != null)
                {
                    builder.AddContent(41, ItemTemplate(item));
                }
                else
                {
                    builder.AddContent(42, TextField(item));
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else if (_isOpen && !_filteredItems.Any() && !string.IsNullOrEmpty(_searchText))
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", DropdownClass);
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "sb-autocomplete__no-results");
            if (NoResultsTemplate != null)
            {
                builder.AddContent(47, NoResultsTemplate);
            }
            else
            {
                builder.OpenElement(48, "span");
                builder.AddContent(49, L["NoResultsFound"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A null Value leaves the text untouched; Clear empties it directly instead.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Value != null)
        {
            _searchText = TextField(Value);
        }
    }

    private async Task OnSearchInput(ChangeEventArgs e)
    {
        _searchText = e.Value?.ToString() ?? "";
        _highlightedIndex = -1;

        // With MinLength 1, deleting the last character gives length 0, so the dropdown closes.
        if (_searchText.Length < MinLength)
        {
            _filteredItems.Clear();
            _isOpen = false;
            return;
        }

        // A timer from an earlier keystroke is dropped so only the latest text is searched: typing
        // "a" then "b" within 300 ms runs one search, for "ab".
        _debounceTimer?.Stop();
        _debounceTimer?.Dispose();

        if (DebounceMs <= 0)
        {
            await PerformSearch();
            return;
        }

        _debounceTimer = new System.Timers.Timer(DebounceMs);
        // Elapsed is raised on a thread-pool thread, so the search is marshalled onto the
        // renderer's context through InvokeAsync.
        _debounceTimer.Elapsed += async (s, args) =>
        {
            // The sender is stopped, not the field, which a later keystroke may already hold.
            ((System.Timers.Timer)s!).Stop();
            try
            {
                await InvokeAsync(async () =>
                {
                    await PerformSearch();
                    // PerformSearch's own last render still shows the spinner, because _isLoading
                    // is cleared in its finally block; this render removes it. Event-handler
                    // callers get this render from the framework instead.
                    StateHasChanged();
                });
            }
            catch (Exception ex)
            {
                // A failed search is handed to the renderer, as a failure in an event handler
                // is, instead of escaping this thread-pool callback.
                await DispatchExceptionAsync(ex);
            }
        };
        _debounceTimer.Start();
    }

    private async Task PerformSearch()
    {
        _isLoading = true;
        // Renders the spinner before awaiting the search.
        StateHasChanged();

        try
        {
            // SearchFunc takes precedence over Items; if neither is set, results from the previous
            // search stay in place.
            if (SearchFunc != null)
            {
                var results = await SearchFunc(_searchText);
                _filteredItems = results.Take(MaxResults).ToList();
            }
            else if (Items != null)
            {
                // For the text "ap", both "Apple" and "Grape" match.
                _filteredItems = Items
                    .Where(item => TextField(item).Contains(_searchText, StringComparison.OrdinalIgnoreCase))
                    .Take(MaxResults)
                    .ToList();
            }

            // Registering only when the dropdown goes from closed to open keeps repeated searches
            // from adding duplicate listeners.
            if (!_isOpen)
            {
                _dotNetRef ??= DotNetObjectReference.Create(this);
                await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.register", _anchorRef, _dotNetRef, "OnClickAway");
            }

            _isOpen = true;

            // The returned flag selects DropdownClass on the next render.
            _shouldFlip = await JSRuntime.InvokeAsync<bool>(
                "VelneNix.select.shouldFlipUp", _anchorRef, 300);

            StateHasChanged();
        }
        finally
        {
            // Runs even if the search or a JavaScript call throws, but does not render; the
            // caller's render reflects it.
            _isLoading = false;
        }
    }

    private async Task OnFocus()
    {
        // Reopens the dropdown with the current text, for example after a click-away closed it.
        if (_searchText.Length >= MinLength && !_isOpen)
        {
            await PerformSearch();
        }
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "ArrowDown":
                // With 3 results, pressing down from -1 gives 0, 1, 2, then stays at 2; with no
                // results, Count - 1 is -1, so it stays -1.
                _highlightedIndex = Math.Min(_highlightedIndex + 1, _filteredItems.Count - 1);
                break;
            case "ArrowUp":
                // From -1, or from 0, the result is 0.
                _highlightedIndex = Math.Max(_highlightedIndex - 1, 0);
                break;
            case "Enter":
                // The bounds check covers a highlight of 0 with no results, and a list that shrank
                // after a new search.
                if (_highlightedIndex >= 0 && _highlightedIndex < _filteredItems.Count)
                    await SelectItem(_filteredItems[_highlightedIndex]);
                break;
            case "Escape":
                _isOpen = false;
                await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
                break;
        }
    }

    private async Task SelectItem(TItem item)
    {
        // The text is set before notifying the parent, and OnParametersSet assigns the same text
        // when the new Value comes back.
        _searchText = TextField(item);
        await ValueChanged.InvokeAsync(item);
        _isOpen = false;
        await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
    }

    private async Task Clear()
    {
        _searchText = "";
        // _isOpen stays true, but with empty text and no results the dropdown renders nothing.
        await ValueChanged.InvokeAsync(default);
        _filteredItems.Clear();
    }

    private bool IsSelected(TItem item)
    {
        // Keys are compared with object.Equals, so boxed value-type keys match by value; with
        // ValueField = x => x.Id, two distinct instances with the same Id both count as selected.
        return Value != null && EqualityComparer<object>.Default.Equals(ValueField(item), ValueField(Value));
    }

    [JSInvokable]
    public async Task OnClickAway()
    {
        if (_isOpen)
        {
            _isOpen = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    public void Dispose()
    {
        // A click-away close leaves the listener registered, so it is removed here.
        if (_dotNetRef != null) _ = JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        // Unregistering comes first, while the reference is still alive; the call is not awaited.
        _dotNetRef?.Dispose();
        // Disposing stops a pending debounce timer, so it cannot start a search after the
        // component is gone.
        _debounceTimer?.Dispose();
    }
}
