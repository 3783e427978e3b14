/*
 * Renders a generic dropdown select by hand with a RenderTreeBuilder: a trigger button showing the
 * chosen item's text or a placeholder, an optional clear button, and, while open, a listbox of
 * options filtered by an optional search box. The open state lives in _isOpen and is changed by
 * Toggle, SelectItem, HandleKeyDown and OnClickAway. Opening registers the anchor element with a
 * JavaScript click-away helper through a DotNetObjectReference, so the script can call back into
 * OnClickAway. Choosing or clearing never sets Value locally; it raises ValueChanged, and the
 * parent must pass the new Value back in. Dispose unregisters the anchor and releases the
 * reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// A select component with click-away detection and smart flip.
/// </summary>
/// <typeparam name="TItem">The type of item in the options.</typeparam>
/// <typeparam name="TValue">The type of value associated with each item.</typeparam>
public class SbSelect<TItem, TValue> : ComponentBase, IDisposable
{
    /// <summary>
    /// Gets the value exposed by this instance.
    /// </summary>
    [Parameter]
    public TValue? Value { get; set; }

    /// <summary>
    /// Gets the value changed callback.
    /// </summary>
    [Parameter]
    public EventCallback<TValue> ValueChanged { get; set; }

    /// <summary>
    /// Gets the items.
    /// </summary>
    [Parameter]
    public IEnumerable<TItem>? Items { get; set; }

    /// <summary>
    /// Gets the text field.
    /// </summary>
    [Parameter]
    public Func<TItem, string> TextField { get; set; } = item => item?.ToString() ?? "";

    /// <summary>
    /// Gets the value field.
    /// </summary>
    [Parameter]
    public Func<TItem, TValue?> ValueField { get; set; } = item => (TValue?)(object?)item;

    /// <summary>
    /// Gets the placeholder.
    /// </summary>
    [Parameter]
    public string? Placeholder { get; set; }

    /// <summary>
    /// Gets a value indicating whether it is searchable.
    /// </summary>
    [Parameter]
    public bool Searchable { get; set; }

    /// <summary>
    /// Gets a value indicating whether it is clearable.
    /// </summary>
    [Parameter]
    public bool Clearable { get; set; }

    /// <summary>
    /// Gets a value indicating whether it is disabled.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Gets the item template.
    /// </summary>
    [Parameter]
    public RenderFragment<TItem>? ItemTemplate { get; set; }

    /// <summary>
    /// Gets the no results template.
    /// </summary>
    [Parameter]
    public RenderFragment? NoResultsTemplate { get; set; }

    /// <summary>
    /// Supplies the fallback texts under the keys Select_Placeholder, Clear, Search_Placeholder and
    /// NoResultsFound.
    /// </summary>
    [Inject]
    private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// Captured on the outer div and passed to every click-away and flip call, so the same element
    /// is registered and unregistered.
    /// </summary>
    private ElementReference _anchorRef;
    private ElementReference _searchRef;
    /// <summary>
    /// Created on the first open and reused for every later registration; Dispose uses its presence
    /// to decide whether to unregister.
    /// </summary>
    private DotNetObjectReference<SbSelect<TItem, TValue>>? _dotNetRef;
    private bool _isOpen;
    /// <summary>
    /// Set from the JavaScript answer on each open and reset only by a Toggle close; a click-away
    /// or selection close leaves it until the next open recomputes it.
    /// </summary>
    private bool _shouldFlip;
    /// <summary>
    /// Cleared by Toggle, SelectItem and OnClickAway but not by Escape, so a later Toggle open
    /// clears it.
    /// </summary>
    private string _searchText = "";

    /// <summary>
    /// Gets the id.
    /// </summary>
    [Parameter]
    public string? Id { get; set; }

    /// <summary>
    /// Gets the label.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Gets a value indicating whether it is required.
    /// </summary>
    [Parameter]
    public bool Required { get; set; }

    /// <summary>
    /// Gets the css class.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// A null Value never counts. When Items has elements, Value counts only if some item's
    /// ValueField equals it, so a value missing from the list shows the placeholder. With no items,
    /// any non-default value counts: for int, 0 gives false and 5 gives true.
    /// </summary>
    private bool HasValue
    {
        get
        {
            if (Value is null) return false;
            if (Items is not null && Items.Any())
                return Items.Any(item => EqualityComparer<TValue?>.Default.Equals(ValueField(item), Value));
            return !EqualityComparer<TValue?>.Default.Equals(Value, default);
        }
    }

    private string IconClass => $"sb-select-trigger__icon{(_isOpen ? " sb-select-trigger__icon--open" : "")}";

    private string DropdownClass => _shouldFlip ? "sb-select-dropdown sb-select-dropdown--flip-up" : "sb-select-dropdown";

    /// <summary>
    /// Whitespace-only search text shows every item. Matching is an ordinal, case-insensitive
    /// substring test on TextField, so "ar" matches both "Mars" and "ARIES". The Where is lazy and
    /// runs again on each enumeration.
    /// </summary>
    private IEnumerable<TItem> FilteredItems
    {
        get
        {
            if (Items is null) return [];
            if (string.IsNullOrWhiteSpace(_searchText)) return Items;
            return Items.Where(item =>
                TextField(item).Contains(_searchText, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Sequence numbers are fixed constants for Blazor's diffing; the clear button sits in its own
    /// region, so its numbers restart at 0 without clashing with the main sequence.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // String concatenation turns a null Class into an empty string, leaving only a trailing
        // space.
        builder.AddAttribute(1, "class", "sb-select-anchor " + Class);
        builder.AddElementReferenceCapture(2, reference => _anchorRef = reference);

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "sb-select__label");
            builder.AddAttribute(5, "for", Id);
            builder.AddContent(6, Label);
            if (Required)
            {
                builder.AddMarkupContent(7, "<span class=\"sb-select__required\" aria-hidden=\"true\">*</span>");
            }
            builder.CloseElement();
        }

        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "type", "button");
        builder.AddAttribute(10, "class", "sb-select-trigger");
        // Keyboard input goes through HandleKeyDown, which also ends in Toggle for the opening
        // keys.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        builder.AddAttribute(12, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        // Blazor leaves out a boolean attribute whose value is false, so the button is disabled
        // only when Disabled is true.
        builder.AddAttribute(13, "disabled", Disabled);
        builder.AddAttribute(14, "aria-haspopup", "listbox");
        builder.AddAttribute(15, "aria-expanded", _isOpen ? "true" : "false");
        builder.AddAttribute(16, "aria-labelledby", Id);

        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", HasValue ? "sb-select-trigger__value" : "sb-select-trigger__placeholder");
        // The placeholder chain runs from the item text to the Placeholder parameter to the
        // localized default.
        var triggerText = HasValue ? GetDisplayText() : Placeholder ?? L["Select_Placeholder"].Value;
        builder.AddContent(19, triggerText);
        builder.CloseElement();
        builder.AddMarkupContent(20, "\n        ");

        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", IconClass);
        builder.OpenComponent<SbIcon>(23);
        builder.AddComponentParameter(24, "Name", "chevron-down");
        builder.AddComponentParameter(25, "Size", SbSize.Sm);
        builder.CloseComponent();
        builder.CloseElement();

        // Closes the trigger, so the clear button is its sibling inside the anchor rather than
        // nested in another button.
        builder.CloseElement();

        // A clear button beside the trigger, as SbSimpleSelect has, reports the default value.
        if (Clearable && HasValue && !Disabled)
        {
            builder.OpenRegion(25);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "sb-select-trigger__clear");
            builder.AddAttribute(3, "aria-label", L["Clear"].Value);
            // Reports default(TValue), which is null for reference types and 0 for int; the list
            // state is untouched and the button disappears only once the parent passes back a
            // Value that HasValue rejects.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ValueChanged.InvokeAsync(default!)));
            builder.OpenComponent<SbIcon>(5);
            builder.AddComponentParameter(6, "Name", "x");
            builder.AddComponentParameter(7, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        if (_isOpen)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", DropdownClass);
            builder.AddAttribute(28, "role", "listbox");

            if (Searchable)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "sb-select-search");
                builder.OpenElement(31, "input");
                builder.AddAttribute(32, "type", "text");
                builder.AddAttribute(33, "class", "sb-select-search__input");
                builder.AddAttribute(34, "placeholder", L["Search_Placeholder"].Value);
                builder.AddAttribute(35, "value", BindConverter.FormatValue(_searchText));
                // The binder writes each input event into _searchText, and the event callback
                // re-renders, so the options re-filter on every keystroke; SetUpdatesAttributeName
                // tells the renderer that this event updates the value attribute.
                builder.AddAttribute(36, "oninput", EventCallback.Factory.CreateBinder(this, text => _searchText = text, _searchText));
                builder.SetUpdatesAttributeName("value");
                builder.AddElementReferenceCapture(37, reference => _searchRef = reference);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "sb-select-options");

            // FilteredItems is enumerated here and again in the loop, so the filter runs twice per
            // render.
            if (FilteredItems.Any())
            {
                foreach (var item in FilteredItems)
                {
                    // Compares with the default equality comparer, the same test HasValue and
                    // GetDisplayText use, so highlight, trigger text and HasValue agree.
                    var isSelected = EqualityComparer<TValue?>.Default.Equals(ValueField(item), Value);

                    builder.OpenElement(40, "button");
                    builder.AddAttribute(41, "type", "button");
                    builder.AddAttribute(42, "class", GetOptionClass(isSelected));
                    builder.AddAttribute(43, "role", "option");
                    builder.AddAttribute(44, "aria-selected", isSelected ? "true" : "false");
                    // foreach gives each iteration its own variable, so each lambda selects the
                    // item of its own button.
                    builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectItem(item)));
                    if (ItemTemplate is not null)
                    {
                        // When set, the template replaces the TextField text inside the option
                        // button.
                        builder.AddContent(46, ItemTemplate(item));
                    }
                    else
                    {
                        builder.AddContent(47, TextField(item));
                    }
                    builder.CloseElement();
                }
            }
            else
            {
                // Shown both for a null or empty Items and when the search matches nothing.
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "sb-select-empty");
                if (NoResultsTemplate is not null)
                {
                    builder.AddContent(50, NoResultsTemplate);
                }
                else
                {
                    builder.OpenElement(51, "span");
                    builder.AddContent(52, L["NoResultsFound"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Returns the text of the first item whose ValueField equals Value, so with duplicate values
    /// the earliest item wins.
    /// </summary>
    private string GetDisplayText()
    {
        if (Items is null || Value is null) return "";
        var item = Items.FirstOrDefault(item => EqualityComparer<TValue?>.Default.Equals(ValueField(item), Value));
        return item is null ? "" : TextField(item);
    }

    private string GetOptionClass(bool isSelected)
    {
        var classes = new List<string> { "sb-select-option" };
        if (isSelected) classes.Add("sb-select-option--selected");
        return string.Join(" ", classes);
    }

    /// <summary>
    /// The Disabled check also covers the keyboard path, which calls Toggle directly.
    /// </summary>
    private async Task Toggle()
    {
        if (Disabled) return;

        _isOpen = !_isOpen;
        _searchText = "";

        if (_isOpen)
        {
            // Registration comes before the flip query, so click-away works even while the flip
            // answer is pending.
            _dotNetRef ??= DotNetObjectReference.Create(this);
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.register", _anchorRef, _dotNetRef, "OnClickAway");

            // Check if we should flip up
            _shouldFlip = await JSRuntime.InvokeAsync<bool>("VelneNix.select.shouldFlipUp", _anchorRef, 300);
            // Re-renders once the flip answer has been stored, so the dropdown class reflects it.
            StateHasChanged();
        }
        else
        {
            // The close path resets the flip so the dropdown class is plain until the next open
            // asks again.
            _shouldFlip = false;
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        }
    }

    /// <summary>
    /// The value is reported before the list closes; the trigger text changes only once the parent
    /// binds the new Value back.
    /// </summary>
    private async Task SelectItem(TItem item)
    {
        TValue? value = ValueField(item);
        await ValueChanged.InvokeAsync(value!);
        _isOpen = false;
        _searchText = "";
        await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
    }

    /// <summary>
    /// Escape acts only while open and Enter, space or ArrowDown only while closed, so no key
    /// closes and reopens in one press; other keys are ignored.
    /// </summary>
    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        if (args.Key == "Escape" && _isOpen)
        {
            _isOpen = false;
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        }
        else if ((args.Key == "Enter" || args.Key == " " || args.Key == "ArrowDown") && !_isOpen)
        {
            await Toggle();
        }
    }

    /// <summary>
    /// Called from JavaScript outside Blazor's event pipeline, so the re-render is marshalled
    /// through InvokeAsync; the flip flag is left for the next Toggle to recompute.
    /// </summary>
    [JSInvokable]
    public async Task OnClickAway()
    {
        if (_isOpen)
        {
            _isOpen = false;
            _searchText = "";
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Performs the dispose operation.
    /// </summary>
    public void Dispose()
    {
        // The reference exists only if the list was opened at least once, and so does a click-away
        // registration, which a click-away close leaves in place.
        if (_dotNetRef != null) _ = JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        // The unregister call above is started but not awaited, so the reference is released right
        // after it is issued.
        _dotNetRef?.Dispose();
    }
}
