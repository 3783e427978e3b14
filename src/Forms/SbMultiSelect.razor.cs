/*
 * A generic multi-select dropdown that builds its markup by hand with RenderTreeBuilder. It shows
 * the chosen values as removable chips and, while open, a listbox of items filtered by an optional
 * search box. It keeps no selection of its own: ToggleItem and RemoveValue copy Values, change the
 * copy and hand it to ValuesChanged, so chips and checkmarks only update once the parent passes
 * the new list back in through Values. Open state, search text and the flip flag are local.
 * Opening registers a JavaScript click-away listener that can call OnClickAway back through a
 * DotNetObjectReference, and Dispose releases that reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Forms
{
    /// <summary>
    /// Multi-select dropdown
    /// </summary>
    /// <typeparam name="TItem">Type of items</typeparam>
    /// <typeparam name="TValue">Type of values</typeparam>
    public class SbMultiSelect<TItem, TValue> : ComponentBase, IDisposable
    {
        /// <summary>
        /// Supplies the fallback texts for the placeholder, the chip remove label, the search
        /// placeholder and the empty message whenever the matching parameter is null.
        /// </summary>
        [Inject]
        private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

        /// <summary>
        /// Used only for the click-away listener and for the flip-up check when opening.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Captured from the outer div on every render and passed to both register and unregister,
        /// so the same element identifies the listener in each call.
        /// </summary>
        private ElementReference _anchorRef;
        private ElementReference _searchRef;
        /// <summary>
        /// Created lazily on the first open and kept for later opens.
        /// </summary>
        private DotNetObjectReference<SbMultiSelect<TItem, TValue>>? _dotNetRef;
        /// <summary>
        /// Decides whether the dropdown subtree is rendered at all; Toggle, HandleKeyDown and
        /// OnClickAway all change it.
        /// </summary>
        private bool _isOpen;
        /// <summary>
        /// Cleared by Toggle and OnClickAway so the list starts unfiltered each time it reopens.
        /// </summary>
        private string _searchText = "";
        /// <summary>
        /// Holds the JavaScript flip-up answer for the current open; Toggle resets it on close.
        /// </summary>
        private bool _shouldFlip;

        /// <summary>
        /// Selected values
        /// </summary>
        [Parameter] public IReadOnlyList<TValue>? Values { get; set; }

        /// <summary>
        /// Values changed callback
        /// </summary>
        [Parameter] public EventCallback<IReadOnlyList<TValue>?> ValuesChanged { get; set; }

        /// <summary>
        /// Available items
        /// </summary>
        [Parameter] public IEnumerable<TItem>? Items { get; set; }

        /// <summary>
        /// Text field selector for display
        /// </summary>
        [Parameter] public Func<TItem, string> TextField { get; set; } = item => item?.ToString() ?? "";

        /// <summary>
        /// Value field selector
        /// </summary>
        [Parameter] public Func<TItem, TValue> ValueField { get; set; } = item => (TValue)(object)item!;

        /// <summary>
        /// Placeholder text
        /// </summary>
        [Parameter] public string? Placeholder { get; set; }

        /// <summary>
        /// Search placeholder
        /// </summary>
        [Parameter] public string? SearchPlaceholder { get; set; }

        /// <summary>
        /// No results text
        /// </summary>
        [Parameter] public string? NoResultsText { get; set; }

        /// <summary>
        /// Aria-label for removing chip
        /// </summary>
        [Parameter] public string? RemoveAriaLabel { get; set; }

        /// <summary>
        /// Enable search filtering
        /// </summary>
        [Parameter] public bool Searchable { get; set; } = false;

        /// <summary>
        /// Maximum selections (null = unlimited)
        /// </summary>
        [Parameter] public int? MaxSelected { get; set; }

        /// <summary>
        /// Disabled state
        /// </summary>
        [Parameter] public bool Disabled { get; set; } = false;

        /// <summary>
        /// Element ID
        /// </summary>
        [Parameter] public string? Id { get; set; }

        /// <summary>
        /// Label text
        /// </summary>
        [Parameter] public string? Label { get; set; }

        /// <summary>
        /// Required field
        /// </summary>
        [Parameter] public bool Required { get; set; } = false;

        /// <summary>
        /// Custom item template
        /// </summary>
        [Parameter] public RenderFragment<TItem>? ItemTemplate { get; set; }

        /// <summary>
        /// Custom chip template
        /// </summary>
        [Parameter] public RenderFragment<TItem>? ChipTemplate { get; set; }

        /// <summary>
        /// Custom no results template
        /// </summary>
        [Parameter] public RenderFragment? NoResultsTemplate { get; set; }

        /// <summary>
        /// Additional CSS class
        /// </summary>
        [Parameter] public string? Class { get; set; }

        /// <summary>
        /// Inline style
        /// </summary>
        [Parameter] public string? Style { get; set; }

        /// <summary>
        /// Adds the disabled modifier after the base class, for example "sb-multi-select-trigger
        /// sb-multi-select--disabled".
        /// </summary>
        private string TriggerCssClass =>
            new System.Text.StringBuilder()
                .Append("sb-multi-select-trigger")
                .Append(Disabled ? " sb-multi-select--disabled" : "")
                .ToString();

        /// <summary>
        /// Picks the upward-opening dropdown variant when the last flip check said so.
        /// </summary>
        private string DropdownClass => _shouldFlip
            ? "sb-select-dropdown sb-select-dropdown--flip-up"
            : "sb-select-dropdown";

        /// <summary>
        /// Recomputed on each access, and the Where result is lazy, so BuildRenderTree filters the
        /// items once for Any and again for the loop.
        /// </summary>
        private IEnumerable<TItem> FilteredItems
        {
            get
            {
                if (Items == null)
                    return [];
                // A null, empty or whitespace-only search shows every item.
                if (string.IsNullOrWhiteSpace(_searchText))
                    return Items;

                // Case-insensitive substring match on the display text, so "an" matches both
                // "Banana" and "ANT"; TextField's result is used directly, so it is expected to be
                // non-null.
                return Items.Where(item => TextField(item).Contains(_searchText, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Sequence numbers are fixed constants and repeat on each loop pass, which lets the diff
        /// match chips and options by position. The tree is the anchor div, an optional label, the
        /// trigger, and the dropdown only while open.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Class is appended after a space, so a null Class leaves a trailing space in the
            // attribute.
            builder.AddAttribute(1, "class", "sb-select-anchor sb-multi-select-anchor " + Class);
            builder.AddAttribute(2, "style", Style);
            builder.AddElementReferenceCapture(3, reference => _anchorRef = reference);

            if (!string.IsNullOrEmpty(Label))
            {
                builder.OpenElement(4, "label");
                builder.AddAttribute(5, "class", "sb-multi-select__label");
                // The label's for attribute takes Id as given.
                builder.AddAttribute(6, "for", Id);
                builder.AddContent(7, Label);
                if (Required)
                    builder.AddMarkupContent(8, "<span class=\"sb-multi-select__required\" aria-hidden=\"true\">*</span>");
                builder.CloseElement();
            }

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", TriggerCssClass);
            // Clicking the trigger opens or closes the dropdown, and its keydown handler lets the
            // keyboard do the same.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            builder.AddAttribute(12, "tabindex", "0");
            builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));

            // A null or empty Values shows the placeholder instead of chips.
            if (Values?.Any() == true)
            {
                foreach (var value in Values)
                {
                    // Scans Items once per chip to find the item whose ValueField equals this
                    // value.
                    var chipItem = GetItemByValue(value);

                    builder.OpenElement(14, "span");
                    builder.AddAttribute(15, "class", "sb-multi-select__chip");
                    // When no item in Items matches the value, the chip is rendered without text
                    // but still has its remove button.
                    // A ChipTemplate, when set, draws the chip's content instead of the text.
                    if (chipItem != null && ChipTemplate is not null)
                        builder.AddContent(16, ChipTemplate(chipItem));
                    else if (chipItem != null)
                        builder.AddContent(16, TextField(chipItem));

                    builder.OpenElement(17, "button");
                    builder.AddAttribute(18, "type", "button");
                    builder.AddAttribute(19, "class", "sb-multi-select__chip-remove");
                    // Stopping propagation keeps a click on the remove button from also reaching
                    // the trigger's onclick and toggling the dropdown.
                    builder.AddEventStopPropagationAttribute(20, "onclick", true);
                    // The lambda captures this chip's value, so each button removes its own value.
                    builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveValue(value)));
                    builder.AddAttribute(22, "aria-label", RemoveAriaLabel ?? L["Remove"].Value);

                    builder.OpenComponent<SbIcon>(23);
                    builder.AddComponentParameter(24, "Name", "x");
                    builder.AddComponentParameter(25, "Size", SbSize.Sm);
                    builder.CloseComponent();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "sb-multi-select__placeholder");
                builder.AddContent(28, Placeholder ?? L["Select_Placeholder"].Value);
                builder.CloseElement();
            }

            builder.CloseElement();

            // While closed, the listbox and search box are not in the tree at all.
            if (_isOpen)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", DropdownClass);
                builder.AddAttribute(31, "role", "listbox");
                builder.AddAttribute(32, "aria-multiselectable", "true");

                if (Searchable)
                {
                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "class", "sb-select-search");
                    builder.OpenElement(35, "input");
                    builder.AddAttribute(36, "type", "text");
                    builder.AddAttribute(37, "class", "sb-select-search__input");
                    builder.AddAttribute(38, "placeholder", SearchPlaceholder ?? L["Search_Placeholder"].Value);
                    // Together with the binder and SetUpdatesAttributeName, this makes a two-way
                    // binding: each keystroke writes _searchText, triggers a re-render and
                    // re-filters FilteredItems.
                    builder.AddAttribute(39, "value", BindConverter.FormatValue(_searchText));
                    builder.AddAttribute(40, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _searchText = value, _searchText));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddElementReferenceCapture(41, reference => _searchRef = reference);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "sb-select-options");

                if (FilteredItems.Any())
                {
                    foreach (var item in FilteredItems)
                    {
                        var itemValue = ValueField(item);
                        // Uses the default equality of TValue, and a null Values counts as nothing
                        // selected.
                        var isSelected = Values?.Contains(itemValue) ?? false;

                        builder.OpenElement(44, "button");
                        builder.AddAttribute(45, "type", "button");
                        builder.AddAttribute(46, "class", GetOptionClass(isSelected));
                        builder.AddAttribute(47, "role", "option");
                        builder.AddAttribute(48, "aria-selected", isSelected ? "true" : "false");
                        // Each button's lambda captures the item of its own loop pass.
                        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleItem(item)));

                        if (isSelected)
                            builder.AddMarkupContent(50, "<span>✓</span>");

                        if (ItemTemplate != null)
                            builder.AddContent(51, ItemTemplate(item));
                        else
                            builder.AddContent(52, TextField(item));

                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(53, "div");
                    builder.AddAttribute(54, "class", "sb-select-empty");
                    // A NoResultsTemplate takes precedence over both NoResultsText and the
                    // localized fallback.
                    if (NoResultsTemplate != null)
                    {
                        builder.AddContent(55, NoResultsTemplate);
                    }
                    else
                    {
                        builder.OpenElement(56, "span");
                        builder.AddContent(57, NoResultsText ?? L["NoResultsFound"].Value);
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
        /// Returns the first item whose ValueField equals the value, or default when Items is null
        /// or nothing matches.
        /// </summary>
        private TItem? GetItemByValue(TValue value)
        {
            if (Items == null)
                return default;

            foreach (var item in Items)
            {
                if (EqualityComparer<TValue>.Default.Equals(ValueField(item), value))
                    return item;
            }

            return default;
        }

        /// <summary>
        /// For example, true gives "sb-select-option sb-select-option--selected" and false gives
        /// "sb-select-option".
        /// </summary>
        private string GetOptionClass(bool isSelected)
        {
            var classes = new List<string> { "sb-select-option" };
            if (isSelected)
                classes.Add("sb-select-option--selected");
            return string.Join(' ', classes);
        }

        /// <summary>
        /// Does nothing while Disabled. Otherwise it flips the open state and clears the search in
        /// both directions.
        /// </summary>
        private async Task Toggle()
        {
            if (Disabled)
                return;

            _isOpen = !_isOpen;
            _searchText = "";

            if (_isOpen)
            {
                // One reference serves every open and is disposed in Dispose; the JS side receives
                // it so it can call OnClickAway later.
                _dotNetRef ??= DotNetObjectReference.Create(this);
                // Registration comes before the flip check, and the flip result arrives only after
                // these awaits.
                await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.register", _anchorRef, _dotNetRef, nameof(OnClickAway));
                _shouldFlip = await JSRuntime.InvokeAsync<bool>("VelneNix.select.shouldFlipUp", _anchorRef, 300);
                // Renders again so the dropdown picks up the flip class; the earlier render drew
                // it without that class.
                StateHasChanged();
            }
            else
            {
                // Closing resets the flip flag so a stale value is not reused, then removes the
                // listener.
                _shouldFlip = false;
                await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
            }
        }

        /// <summary>
        /// Removes the value if it is already chosen, otherwise adds it. For example, with
        /// MaxSelected 2 and Values [a, b], clicking c returns without raising ValuesChanged, while
        /// clicking a raises [b].
        /// </summary>
        private async Task ToggleItem(TItem item)
        {
            var value = ValueField(item);
            // Works on a copy so the parent's list is never changed in place.
            var currentList = Values?.ToList() ?? new List<TValue>();

            if (currentList.Contains(value))
            {
                currentList.Remove(value);
            }
            else
            {
                if (MaxSelected.HasValue && currentList.Count >= MaxSelected.Value)
                    return;
                currentList.Add(value);
            }

            // The dropdown stays open after a pick, so several items can be chosen in a row.
            await ValuesChanged.InvokeAsync(currentList);
        }

        /// <summary>
        /// List.Remove drops only the first equal entry; ValuesChanged is raised even when the
        /// value was absent.
        /// </summary>
        private async Task RemoveValue(TValue value)
        {
            var currentList = Values?.ToList() ?? new List<TValue>();
            currentList.Remove(value);
            await ValuesChanged.InvokeAsync(currentList);
        }

        /// <summary>
        /// Escape while open closes the dropdown and unregisters the listener, but leaves
        /// _searchText and _shouldFlip; Toggle clears or recomputes both on the next open.
        /// </summary>
        private async Task HandleKeyDown(KeyboardEventArgs args)
        {
            if (args.Key == "Escape" && _isOpen)
            {
                _isOpen = false;
                await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
            }
            else if (args.Key is "Enter" or " " or "ArrowDown" && !_isOpen)
            {
                await Toggle();
            }
        }

        /// <summary>
        /// Called from JavaScript outside Blazor's own event handling, so it re-renders through
        /// InvokeAsync; it acts only while the dropdown is open.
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
        /// The unregister call runs only if the reference was ever created, meaning the dropdown
        /// was opened at least once. Its task is discarded and not awaited.
        /// </summary>
        public void Dispose()
        {
            // A click-away close leaves the listener registered, so it is removed here too.
            if (_dotNetRef != null) _ = JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
            // Releases the reference so JavaScript can no longer call back into this instance.
            _dotNetRef?.Dispose();
        }
    }
}
