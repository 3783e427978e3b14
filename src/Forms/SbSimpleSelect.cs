/*
 * Renders a dropdown selector whose options come from hidden child content. Child components
 * receive this component through a cascading value and register option records. Those records feed
 * the trigger's display text and the filtered list in the open popover. Selecting, clearing and
 * keyboard input only raise ValueChanged, so the shown value changes once the parent passes a new
 * Value back. Opening registers a JavaScript click-away watcher on the anchor and asks JavaScript
 * whether the popover should open upward, and OnClickAway is the callback that closes it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Forms
{
    /// <summary>
    /// A custom select dropdown with built-in RTL support.
    /// RTL is handled entirely in CSS via the parent container's dir="rtl" attribute.
    /// </summary>
    public class SbSimpleSelect<TValue> : ComponentBase, IDisposable, ISbSelectOptionContext<TValue>
    {
        /// <summary>
        /// L supplies the fallback placeholder, search placeholder, no-results and clear-button
        /// texts whenever the matching parameters are null.
        /// </summary>
        [Inject] private IStringLocalizer<VelneNixResource> L { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

        // ─── CASCADING VALUE ─────────────────────────────────────────────────
        /// <summary>Child SbSimpleSelectOption components. Usually hidden via display:none.</summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }

        // ─── STATE ───────────────────────────────────────────────────────────
        /// <summary>The currently selected value.</summary>
        [Parameter] public TValue? Value { get; set; }
        /// <summary>
        /// Raised by selecting an option and by clearing; this component never assigns Value
        /// itself, so the parent must pass the new value back for the display to change.
        /// </summary>
        [Parameter] public EventCallback<TValue?> ValueChanged { get; set; }

        /// <summary>Label displayed above the select.</summary>
        [Parameter] public string? Label { get; set; }

        /// <summary>Placeholder text shown when no value is selected.</summary>
        [Parameter] public string? Placeholder { get; set; }

        /// <summary>Placeholder shown in the search box.</summary>
        [Parameter] public string? SearchPlaceholder { get; set; }

        /// <summary>Text shown when no options match the search filter.</summary>
        [Parameter] public string? NoResultsText { get; set; }

        /// <summary>Enables a search/filter input at the top of the dropdown.</summary>
        [Parameter] public bool Searchable { get; set; }

        /// <summary>Enables a clear ("×") button when a value is selected.</summary>
        [Parameter] public bool Clearable { get; set; }

        /// <summary>Disables the select when true.</summary>
        [Parameter] public bool Disabled { get; set; }

        /// <summary>Custom template shown when the search returns no results.</summary>
        [Parameter] public RenderFragment? NoResultsTemplate { get; set; }

        // ─── VISUAL ──────────────────────────────────────────────────────────
        [Parameter] public string? Id { get; set; }
        [Parameter] public string? Class { get; set; }
        [Parameter] public string? Style { get; set; }

        // ─── INTERNAL STATE ──────────────────────────────────────────────────
        private ElementReference _anchorRef;
        private ElementReference _searchRef;
        /// <summary>
        /// Created on the first opening and reused afterwards; Dispose treats a non-null reference
        /// as a sign that a JavaScript registration may still exist.
        /// </summary>
        private DotNetObjectReference<SbSimpleSelect<TValue>>? _dotNetRef;
        /// <summary>
        /// Controls whether the popover is rendered and which chevron class IconClass returns.
        /// </summary>
        private bool _isOpen;
        /// <summary>
        /// Holds the result of the last flip query; closing resets it to false, so each opening
        /// starts downward until JavaScript answers.
        /// </summary>
        private bool _shouldFlip;
        /// <summary>
        /// Cleared on every toggle, on selection and on click-away, so a filter typed during one
        /// opening does not carry over to the next.
        /// </summary>
        private string _searchText = "";
        /// <summary>
        /// Registered options in registration order, kept unique by value under the default
        /// equality comparer.
        /// </summary>
        private List<SbSelectOptionInfo<TValue>> _options = new();

        // ─── STYLE HELPERS ──────────────────────────────────────────────────

        private bool HasValue
        {
            // Null means empty. An enum value always counts as set, so an enum member with value 0
            // is still displayed. Any other type counts as empty when it equals its default, so an
            // int 0 shows the placeholder.
            get
            {
                if (Value is null) return false;
                if (typeof(TValue).IsEnum) return true;
                return !EqualityComparer<TValue>.Default.Equals(Value, default!);
            }
        }

        /// <summary>
        /// Adds the open modifier while the popover is shown; the class goes to whichever chevron
        /// span is rendered.
        /// </summary>
        private string IconClass => "sb-select-trigger__icon" +
            (_isOpen ? " sb-select-trigger__icon--open" : "");

        private string DropdownClass => _shouldFlip
            ? "sb-select-dropdown sb-select-dropdown--flip-up"
            : "sb-select-dropdown";

        // ─── ISbSelectOptionContext IMPLEMENTATION ───────────────────────────

        void ISbSelectOptionContext<TValue>.RegisterOption(SbSelectOptionInfo<TValue> option)
        {
            // Prevent duplicates
            if (!_options.Any(o => EqualityComparer<TValue>.Default.Equals(o.Value, option.Value)))
            {
                // The duplicate check keeps the first record for a value, so a repeated
                // registration neither adds a record nor requests another render.
                _options.Add(option);
                // Options register while this select renders, so it renders again to show their
                // text in place of the raw value.
                StateHasChanged();
            }
        }

        // ─── PARAMETER LIFECYCLE ─────────────────────────────────────────────

        protected override void OnParametersSet()
        {
            // Re-register options on every render to keep in sync with child components
            _options.Clear();
        }

        // ─── FILTERED OPTIONS ────────────────────────────────────────────────

        private IEnumerable<SbSelectOptionInfo<TValue>> FilteredOptions
        {
            get
            {
                // Whitespace-only search text counts as no filter and returns the full list.
                if (string.IsNullOrWhiteSpace(_searchText))
                    return _options;
                // Case-insensitive substring match on the option text, falling back to the value's
                // string form. For example, "ab" matches the text "Cabin", and an option with null
                // text and value 42 matches "4".
                return _options.Where(option =>
                    (option.Text ?? option.Value?.ToString() ?? "")
                        .Contains(_searchText, StringComparison.OrdinalIgnoreCase));
            }
        }

        // ─── METHODS ─────────────────────────────────────────────────────────

        private string GetDisplayText()
        {
            if (Value is null) return "";
            // Takes the first registered option equal to Value and prefers its text over its
            // value's string form.
            var option = _options.FirstOrDefault(o => EqualityComparer<TValue>.Default.Equals(o.Value, Value));
            if (option is not null) return option.Text ?? option.Value?.ToString() ?? "";
            // Reached when no registered option matches, for instance before the children have
            // registered.
            return Value.ToString() ?? "";
        }

        private string GetOptionClass(bool isSelected, bool isDisabled)
        {
            // Always starts with the base class, then adds modifiers; both flags give
            // "sb-select-option sb-select-option--selected sb-select-option--disabled".
            var classes = new List<string> { "sb-select-option" };
            if (isSelected) classes.Add("sb-select-option--selected");
            if (isDisabled) classes.Add("sb-select-option--disabled");
            return string.Join(" ", classes);
        }

        private async Task Toggle()
        {
            // A disabled select neither opens nor closes here; the trigger button also carries the
            // disabled attribute.
            if (Disabled) return;
            _isOpen = !_isOpen;
            // The search text is reset on both opening and closing.
            _searchText = "";

            if (_isOpen)
            {
                // The same reference is reused for every later opening and released in Dispose.
                _dotNetRef ??= DotNetObjectReference.Create(this);
                // JavaScript receives the anchor element, this component's reference and the name
                // of the invokable callback, OnClickAway.
                await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.register", _anchorRef, _dotNetRef, "OnClickAway");

                // Check if dropdown should flip up (expected dropdown height ≈ 300px)
                _shouldFlip = await JSRuntime.InvokeAsync<bool>(
                    "VelneNix.select.shouldFlipUp",
                    _anchorRef, 300);

                // Renders again so the popover picks up the flip class returned by the query.
                StateHasChanged();
            }
            else
            {
                // Closing resets the flip and removes the anchor's click-away registration.
                _shouldFlip = false;
                await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
            }
        }

        private async Task SelectOption(SbSelectOptionInfo<TValue> option)
        {
            // Disabled options are ignored here as well as through the button's disabled
            // attribute.
            if (option.Disabled) return;
            // The value goes to the parent first, and then the popover closes; the selected mark
            // moves only after the parent passes the value back.
            await ValueChanged.InvokeAsync(option.Value);
            _isOpen = false;
            _searchText = "";
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        }

        private async Task HandleClear()
        {
            // Needs Clearable and an enabled select, which are also the conditions under which the
            // clear button is rendered.
            if (Disabled || !Clearable) return;
            // Sends default(TValue), such as null for a reference type or 0 for int, which
            // HasValue treats as empty for non-enum types.
            await ValueChanged.InvokeAsync(default);
        }

        private async Task HandleKeyDown(KeyboardEventArgs args)
        {
            // Escape acts only while open and closes without clearing the search text; the next
            // Toggle clears it.
            if (args.Key == "Escape" && _isOpen)
            {
                _isOpen = false;
                await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
            }
            else if (args.Key is "Enter" or " " or "ArrowDown" && !_isOpen)
            {
                // Enter, Space and ArrowDown only open the popover, and while it is open they do
                // nothing here; the is-pattern binds before &&, so !_isOpen applies to all three
                // keys.
                await Toggle();
            }
        }

        /// <summary>
        /// Called from JavaScript outside Blazor's event flow, so the render request is marshalled
        /// onto the renderer's context through InvokeAsync.
        /// </summary>
        [JSInvokable]
        public async Task OnClickAway()
        {
            // A callback that arrives after the popover has already closed changes nothing.
            if (_isOpen)
            {
                _isOpen = false;
                _searchText = "";
                await InvokeAsync(StateHasChanged);
            }
        }

        // ─── RENDER ──────────────────────────────────────────────────────────

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascade context to child options (they register via cascade) — hidden visually
            builder.OpenComponent<CascadingValue<ISbSelectOptionContext<TValue>>>(0);
            // The component passes itself as the context, so children find it as
            // ISbSelectOptionContext<TValue>.
            builder.AddComponentParameter(1, "Value", (ISbSelectOptionContext<TValue>)this);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenElement(3, "div");
                // Children render inside a hidden div, so their own markup stays invisible while
                // they still take part in rendering and register options.
                childBuilder.AddAttribute(4, "style", "display: none;");
                childBuilder.AddContent(5, ChildContent);
                childBuilder.CloseElement();
            }));
            builder.CloseComponent();

            // Trigger / anchor
            builder.OpenElement(6, "div");
            // Class is appended after a space; a null Class leaves the base class plus a trailing
            // space.
            builder.AddAttribute(7, "class", "sb-select-anchor " + Class);
            builder.AddAttribute(8, "style", Style);
            // The captured anchor is what the click-away and flip JavaScript calls receive, so
            // those calls need the anchor to have rendered.
            builder.AddElementReferenceCapture(9, element => _anchorRef = element);

            if (!string.IsNullOrEmpty(Label))
            {
                builder.OpenElement(10, "label");
                builder.AddAttribute(11, "class", "sb-select-label");
                builder.AddContent(12, Label);
                builder.CloseElement();
            }

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "sb-select-trigger");

            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "sb-select-trigger__main");
            // Click and keydown both lead to Toggle; HandleKeyDown filters which keys do so.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            builder.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(20, "disabled", Disabled);
            builder.AddAttribute(21, "aria-haspopup", "listbox");
            // Mirrors _isOpen for assistive technology.
            builder.AddAttribute(22, "aria-expanded", _isOpen ? "true" : "false");
            builder.AddAttribute(23, "aria-labelledby", Id);

            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", HasValue ? "sb-select-trigger__value" : "sb-select-trigger__placeholder");
            // Shows the display text when HasValue, otherwise Placeholder or the localized
            // default.
            builder.AddContent(26, HasValue ? GetDisplayText() : (Placeholder ?? L["Select_Placeholder"].Value));
            builder.CloseElement();

            // The chevron goes inside the trigger only when no clear button is shown; this
            // condition is the exact complement of the one below, so exactly one chevron is drawn.
            if (!Clearable || !HasValue || Disabled)
            {
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", IconClass);
                builder.OpenComponent<SbIcon>(29);
                builder.AddComponentParameter(30, "Name", "chevron-down");
                builder.AddComponentParameter(31, "Size", SbSize.Sm);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Clear button — outside main trigger to avoid event bubbling
            if (Clearable && HasValue && !Disabled)
            {
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "type", "button");
                builder.AddAttribute(34, "class", "sb-select-trigger__clear");
                builder.AddAttribute(35, "aria-label", L["Clear"].Value);
                // tabindex -1 keeps the clear button out of the tab order.
                builder.AddAttribute(36, "tabindex", "-1");
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClear));
                builder.OpenComponent<SbIcon>(38);
                builder.AddComponentParameter(39, "Name", "x");
                builder.AddComponentParameter(40, "Size", SbSize.Sm);
                builder.CloseComponent();
                builder.CloseElement();

                // The chevron is placed after the clear button here, because the trigger holds
                // none in this case.
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", IconClass);
                builder.OpenComponent<SbIcon>(43);
                builder.AddComponentParameter(44, "Name", "chevron-down");
                builder.AddComponentParameter(45, "Size", SbSize.Sm);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Dropdown popover
            if (_isOpen)
            {
                builder.OpenElement(46, "div");
                // DropdownClass adds the flip-up modifier when the last query said so.
                builder.AddAttribute(47, "class", DropdownClass);
                builder.AddAttribute(48, "role", "listbox");

                // Search input
                if (Searchable)
                {
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "sb-select-search");
                    builder.OpenElement(51, "input");
                    builder.AddAttribute(52, "type", "text");
                    builder.AddAttribute(53, "class", "sb-select-search__input");
                    builder.AddAttribute(54, "placeholder", SearchPlaceholder ?? L["Search_Placeholder"].Value);
                    // Manual two-way binding: the value attribute shows _searchText, and each
                    // input event writes the typed text (null becomes empty).
                    // SetUpdatesAttributeName tells the renderer that this event updates value.
                    // Each keystroke re-renders, so FilteredOptions is recomputed.
                    builder.AddAttribute(55, "value", BindConverter.FormatValue(_searchText));
                    builder.AddAttribute(56, "oninput", EventCallback.Factory.CreateBinder(this, text => _searchText = text ?? "", _searchText));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddElementReferenceCapture(57, element => _searchRef = element);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Options list
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "sb-select-options");
                // FilteredOptions is evaluated twice, once to choose between the list and the
                // empty state and once to render the buttons.
                if (FilteredOptions.Any())
                {
                    foreach (var option in FilteredOptions)
                    {
                        // Each option is compared with the current Value using the default
                        // comparer.
                        var isSelected = EqualityComparer<TValue>.Default.Equals(option.Value, Value);
                        builder.OpenElement(60, "button");
                        builder.AddAttribute(61, "type", "button");
                        builder.AddAttribute(62, "class", GetOptionClass(isSelected, option.Disabled));
                        builder.AddAttribute(63, "role", "option");
                        builder.AddAttribute(64, "aria-selected", isSelected ? "true" : "false");
                        builder.AddAttribute(65, "disabled", option.Disabled);
                        // Each foreach iteration has its own option variable, so every button's
                        // handler selects its own option.
                        builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectOption(option)));
                        // An option's ChildContent takes precedence over its text, and its text
                        // over the value's string form.
                        if (option.ChildContent is not null)
                        {
                            builder.AddContent(67, option.ChildContent);
                        }
                        else
                        {
                            builder.AddContent(68, option.Text ?? option.Value?.ToString() ?? string.Empty);
                        }
                        builder.CloseElement();
                    }
                }
                else
                {
                    // No results
                    builder.OpenElement(69, "div");
                    builder.AddAttribute(70, "class", "sb-select-empty");
                    // The empty state also appears when no option has registered at all, not only
                    // when a search filters every option out; NoResultsTemplate takes precedence
                    // over NoResultsText, then the localized text.
                    if (NoResultsTemplate is not null)
                    {
                        builder.AddContent(71, NoResultsTemplate);
                    }
                    else
                    {
                        builder.OpenElement(72, "span");
                        builder.AddContent(73, NoResultsText ?? L["NoResultsFound"].Value);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes the anchor div that wraps the label, the trigger and the popover.
            builder.CloseElement();
        }

        // ─── DISPOSE ─────────────────────────────────────────────────────────

        public void Dispose()
        {
            // A JS click-away registration that is still active is removed, then the .NET
            // reference is released.
            if (_dotNetRef != null) _ = JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
            _dotNetRef?.Dispose();
        }
    }
}
