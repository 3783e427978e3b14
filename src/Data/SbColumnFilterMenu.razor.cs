/*
 * Renders a per-column filter control: an icon button that toggles a fixed-position dropdown where
 * the user picks an operator, enters one or two values, and then applies, clears or cancels. While
 * the dropdown is open, every render is followed by a JS measurement of the wrapper element in
 * OnAfterRenderAsync. That measurement is turned into an inline position style, and the component
 * re-renders only when the style changes. Editing state lives in private fields that
 * OnParametersSet seeds from CurrentFilter and that the default inputs or a FilterTemplate change.
 * ApplyFilter converts those fields into an SbFilter for OnFilterChanged, and Apply, Clear and
 * Cancel all close the dropdown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;
using Microsoft.Extensions.Localization;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Components.Forms;
using ValdeRa.VelneNix.Contracts.Data;
using ValdeRa.VelneNix.Localization;
using ValdeRa.VelneNix.Components.Common;

namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// The menu never keeps an applied filter of its own: HasActiveFilter, the trigger's look and the
/// Clear button depend only on CurrentFilter, so they change only when the parent passes a new
/// value.
/// </summary>
public class SbColumnFilterMenu : ComponentBase
{
    /// <summary>
    /// Filled from the object returned by the VelneNix.dom.getBoundingRectObject call. Top, Left
    /// and Right feed position: fixed offsets directly, so they are read as viewport coordinates.
    /// </summary>
    private sealed record BoundingRect(
        double Top, 
        double Left, 
        double Bottom, 
        double Right, 

        double Width, 
        double Height,
        /// <summary>True when the document uses right-to-left direction.</summary>
        bool IsRtl = false,
        /// <summary>Viewport width at measurement time (0 = unknown, skip clamping).</summary>
        double ViewportWidth = 0
        );

    /// <summary>
    /// Captures the outer wrapper div, not the icon button, so the dropdown is placed against the
    /// wrapper's rectangle.
    /// </summary>
    private ElementReference _triggerRef;
    /// <summary>
    /// Null before the first measurement, after a failed JS call and after closing; a null value
    /// renders the dropdown with no style attribute.
    /// </summary>
    private string? _dropdownFixedStyle;
    private bool _isOpen;

    // Filter state
    private string? _filterValue;
    /// <summary>
    /// Upper bound of a Between filter. It is shown and used only while the operator is Between,
    /// but it is kept when the operator changes, so switching back to Between shows it again.
    /// </summary>
    private string? _filterValue2;
    /// <summary>
    /// Only a starting value: the first OnParametersSet replaces it with Contains for string
    /// columns and Equals for all others.
    /// </summary>
    private SbFilterOperator _selectedOperator = SbFilterOperator.Contains;
    /// <summary>
    /// _syncedFilter is the CurrentFilter last copied into the editing fields. _synced records that
    /// a copy has happened at all, so the first OnParametersSet syncs even when CurrentFilter
    /// starts as null.
    /// </summary>
    private SbFilter? _syncedFilter;
    private bool _synced;

    /// <summary>
    /// Written into each SbFilter. When it is null or empty, ApplyFilter closes the menu without
    /// raising OnFilterChanged.
    /// </summary>
    [Parameter]
    public string Field { get; set; } = default!;

    [Parameter]
    public string ColumnTitle { get; set; } = "";

    /// <summary>
    /// Chooses the operator list, the input type and how ConvertValue parses text; a nullable type
    /// counts as its underlying type.
    /// </summary>
    [Parameter]
    public Type FieldType { get; set; } = typeof(string);

    [Parameter]
    public SbFilter? CurrentFilter { get; set; }

    /// <summary>
    /// Raised by Apply with the new filter, or with null when Clear is pressed or when Apply finds
    /// a value operator with no value.
    /// </summary>
    [Parameter]
    public EventCallback<SbFilter?> OnFilterChanged { get; set; }

    /// <summary>
    /// Replaces only the default operator and value inputs. It receives this component so it can
    /// call SetOperator and SetFilterValue, and Apply then builds the filter from what it set.
    /// </summary>
    [Parameter]
    public RenderFragment<SbColumnFilterMenu>? FilterTemplate { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

    /// <summary>
    /// Public so a parent holding a reference can open or close the menu. The setter re-renders
    /// only on a real change, and closing lets OnAfterRenderAsync drop the stored position.
    /// </summary>
    public bool IsOpen
    {
        get => _isOpen;
        set
        {
            if (_isOpen != value)
            {
                _isOpen = value;
                StateHasChanged();
            }
        }
    }

    public bool HasActiveFilter => CurrentFilter != null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literals so the renderer's diff can line up elements between
        // renders; the gaps between them leave room for new markup.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-filter-menu " + (IsOpen ? "sb-filter-menu--open" : ""));
        // Stops clicks and keys inside the menu from bubbling to parent elements such as the
        // column header and the grid's keyboard handler.
        builder.AddEventStopPropagationAttribute(2, "onclick", true);
        builder.AddEventStopPropagationAttribute(2, "onkeydown", true);
        builder.AddElementReferenceCapture(3, element => _triggerRef = element);

        builder.OpenComponent<SbIconButton>(4);
        builder.AddComponentParameter(5, "Size", SbSize.Sm);
        builder.AddComponentParameter(6, "Variant", SbButtonVariant.Ghost);
        builder.AddComponentParameter(7, "Color", HasActiveFilter ? SbColor.Primary : SbColor.Secondary);
        builder.AddComponentParameter(8, "Class", GetTriggerClass());
        builder.AddComponentParameter(9, "AriaLabel", L["FilterBy", ColumnTitle].Value);
        // Toggling only flips IsOpen. The position is computed after the resulting render, so the
        // dropdown's first frame uses the stored style, which is null after a close.
        builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMenu));
        builder.AddAttribute(11, "Icon", (RenderFragment)(iconBuilder =>
        {
            iconBuilder.OpenComponent<SbIcon>(12);
            iconBuilder.AddComponentParameter(13, "Name", HasActiveFilter ? "filter" : "more-vertical");
            iconBuilder.AddComponentParameter(14, "Size", SbSize.Sm);
            iconBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        if (IsOpen)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "sb-filter-menu__dropdown sb-filter-menu__dropdown--fixed");
            builder.AddAttribute(17, "style", _dropdownFixedStyle);
            builder.AddAttribute(18, "role", "dialog");
            builder.AddAttribute(19, "aria-label", L["FilterOptions"].Value);

            // Header
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "sb-filter-menu__header");
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "sb-filter-menu__title");
            builder.AddContent(24, L["FilterBy", ColumnTitle].Value);
            builder.CloseElement();
            if (HasActiveFilter)
            {
                builder.OpenComponent<SbButton>(25);
                builder.AddComponentParameter(26, "Size", SbSize.Sm);
                builder.AddComponentParameter(27, "Variant", SbButtonVariant.Ghost);
                builder.AddComponentParameter(28, "Color", SbColor.Secondary);
                builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilter));
                builder.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, L["Clear"].Value)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Content
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "sb-filter-menu__content");
            if (FilterTemplate != null)
            {
                // The header and the Cancel and Apply buttons still render around the template.
                builder.AddContent(35, FilterTemplate(this));
            }
            else
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "sb-filter-menu__field");
                builder.OpenElement(38, "label");
                builder.AddAttribute(39, "class", "sb-filter-menu__label");
                builder.AddContent(40, L["Operator"].Value);
                builder.CloseElement();
                builder.OpenComponent<SbSelect<SbFilterOperator, SbFilterOperator>>(42);
                // The list is rebuilt on each render from FieldType.
                builder.AddComponentParameter(43, "Items", GetAvailableOperators().ToList());
                builder.AddComponentParameter(44, "Value", _selectedOperator);
                // Created with this component as receiver, so the callback re-renders afterwards,
                // and that render shows or hides the value inputs for the new operator.
                builder.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<SbFilterOperator>(this, (SbFilterOperator v) => _selectedOperator = v));
                builder.AddComponentParameter(46, "ValueField", (Func<SbFilterOperator, SbFilterOperator>)(op => op));
                builder.AddComponentParameter(47, "TextField", (Func<SbFilterOperator, string>)(op => GetOperatorLabel(op)));
                builder.AddComponentParameter(48, "Placeholder", L["Operator"].Value);
                builder.AddComponentParameter(49, "Class", "sb-filter-menu__select");
                builder.CloseComponent();
                builder.CloseElement();

                // IsNull and IsNotNull take no value, so no value input is rendered for them.
                if (!IsNullOperator(_selectedOperator))
                {
                    builder.OpenElement(50, "div");
                    builder.AddAttribute(51, "class", "sb-filter-menu__field");
                    builder.OpenElement(52, "label");
                    builder.AddAttribute(53, "class", "sb-filter-menu__label");
                    builder.AddContent(54, L["Value"].Value);
                    builder.CloseElement();
                    if (IsBoolType())
                    {
                        builder.OpenComponent<SbSelect<bool?, bool?>>(55);
                        builder.AddComponentParameter(56, "Items", new bool?[] { true, false });
                        // Empty text shows the placeholder; any other text shows Yes only if it
                        // equals "true" ignoring case, otherwise No.
                        builder.AddComponentParameter(57, "Value", string.IsNullOrEmpty(_filterValue) ? null : (bool?)string.Equals(_filterValue, "true", StringComparison.OrdinalIgnoreCase));
                        // Stores text that ConvertValue's bool.Parse can read; a null selection is
                        // stored as "false".
                        builder.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<bool?>(this, (bool? v) => _filterValue = v == true ? "true" : "false"));
                        builder.AddComponentParameter(59, "ValueField", (Func<bool?, bool?>)(b => b));
                        builder.AddComponentParameter(60, "TextField", (Func<bool?, string>)(b => b == true ? L["Yes"].Value : L["No"].Value));
                        builder.AddComponentParameter(61, "Placeholder", L["Value"].Value);
                        builder.AddComponentParameter(62, "Class", "sb-filter-menu__select");
                        builder.CloseComponent();
                    }
                    else
                    {
                        AddValueInput(builder, 63, _filterValue, value => _filterValue = value);
                    }
                    builder.CloseElement();

                    // The second bound goes through the same helper as the first, so both inputs
                    // always share the same input type.
                    if (_selectedOperator == SbFilterOperator.Between)
                    {
                        builder.OpenElement(81, "div");
                        builder.AddAttribute(82, "class", "sb-filter-menu__field");
                        builder.OpenElement(83, "label");
                        builder.AddAttribute(84, "class", "sb-filter-menu__label");
                        builder.AddContent(85, L["And"].Value);
                        builder.CloseElement();
                        AddValueInput(builder, 86, _filterValue2, value => _filterValue2 = value);
                        builder.CloseElement();
                    }
                }
            }
            builder.CloseElement();

            // Actions
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "sb-filter-menu__actions");
            builder.OpenComponent<SbButton>(107);
            builder.AddComponentParameter(108, "Size", SbSize.Sm);
            builder.AddComponentParameter(109, "Variant", SbButtonVariant.Outline);
            builder.AddComponentParameter(110, "Color", SbColor.Secondary);
            // Cancel only closes. The edited fields stay as they are, so reopening shows the
            // unapplied edits until CurrentFilter changes.
            builder.AddComponentParameter(111, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(112, "ChildContent", (RenderFragment)(content => content.AddContent(113, L["Cancel"].Value)));
            builder.CloseComponent();
            builder.OpenComponent<SbButton>(115);
            builder.AddComponentParameter(116, "Size", SbSize.Sm);
            builder.AddComponentParameter(117, "Variant", SbButtonVariant.Solid);
            builder.AddComponentParameter(118, "Color", SbColor.Primary);
            builder.AddComponentParameter(119, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilter));
            builder.AddAttribute(120, "ChildContent", (RenderFragment)(content => content.AddContent(121, L["Apply"].Value)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one native input whose type follows FieldType: date for DateTime and DateOnly,
    /// number for the five numeric types, and text otherwise.
    /// </summary>
    private void AddValueInput(RenderTreeBuilder builder, int sequence, string? value, Action<string?> setValue)
    {
        // The region scopes the inner sequence numbers 0 to 5, so this helper can run twice in one
        // render at outer sequences 63 and 86.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", IsDateType() ? "date" : IsNumericType() ? "number" : "text");
        builder.AddAttribute(2, "class", "sb-filter-menu__input");
        builder.AddAttribute(3, "value", value);
        // Bound to change rather than input, so the field updates when the input commits a value
        // and not on every keystroke; a missing value becomes null.
        builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => setValue(e.Value?.ToString())));
        builder.AddAttribute(5, "placeholder", L["EnterValue_Placeholder"].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (IsOpen)
        {
            try
            {
                var rect = await JSRuntime.InvokeAsync<BoundingRect>(
                    "VelneNix.dom.getBoundingRectObject",
                    _triggerRef);
                if (rect != null)
                {
                    var previousStyle = _dropdownFixedStyle;
                    const double menuWidth = 240d;
                    // Places the menu 4px below the trigger: for example, Top 100 and Height 32
                    // give top: 136px.
                    var top = rect.Top + rect.Height + 4;
                    // The invariant culture makes CSS always get a period as the decimal
                    // separator, whatever the current culture.
                    var invariant = CultureInfo.InvariantCulture;
                    // Zero means the viewport width is unknown, and every clamp below is then
                    // skipped.
                    var vw = rect.ViewportWidth > 0 ? rect.ViewportWidth : 0d;
                    if (rect.IsRtl)
                    {
                        // Align menu's inline-end edge with the trigger's inline-end edge.
                        var right = vw > 0 ? vw - rect.Right : 0d;
                        // When the trigger's right edge is less than 240px from the viewport's
                        // left edge, the menu is pinned to that left edge. With a 1000px viewport
                        // and Right 200, right becomes 760 and the menu spans 0 to 240 instead of
                        // -40 to 200. With no known width, right stays 0 and the menu sits at the
                        // viewport's right edge.
                        if (vw > 0 && rect.Right < menuWidth)
                        {
                            right = vw - menuWidth;
                        }
                        _dropdownFixedStyle = $"position: fixed; top: {top.ToString(invariant)}px; right: {right.ToString(invariant)}px; left: auto; min-width: {menuWidth.ToString(invariant)}px;";
                    }
                    else
                    {
                        var left = rect.Left;
                        // Shifts the menu so it ends at the viewport edge: Left 900 in a 1000px
                        // viewport becomes 760, spanning 760 to 1000.
                        if (vw > 0 && left + menuWidth > vw)
                        {
                            left = vw - menuWidth;
                        }
                        _dropdownFixedStyle = $"position: fixed; top: {top.ToString(invariant)}px; left: {left.ToString(invariant)}px; right: auto; min-width: {menuWidth.ToString(invariant)}px;";
                    }
                    // Re-renders so a changed style takes effect. That render measures again, so
                    // re-rendering an unchanged style would measure and render without end.
                    if (_dropdownFixedStyle != previousStyle)
                        await InvokeAsync(StateHasChanged);
                }
            }
            catch (JSException)
            {
                // A failed measurement drops the position but triggers no render, so the null
                // style appears only at the next render.
                _dropdownFixedStyle = null;
            }
        }
        else if (!IsOpen)
        {
            // Clearing here means the next open starts with no position instead of one from an
            // earlier trigger location.
            _dropdownFixedStyle = null;
        }
    }

    /// <summary>
    /// Re-syncs the editing state from CurrentFilter only when CurrentFilter changes, so a parent
    /// re-render (for example from a FilterTemplate's handler) keeps unapplied edits.
    /// </summary>
    protected override void OnParametersSet()
    {
        // The static object.Equals treats two nulls as equal; otherwise CurrentFilter's own Equals
        // decides whether anything changed.
        if (_synced && Equals(CurrentFilter, _syncedFilter))
            return;
        _synced = true;
        _syncedFilter = CurrentFilter;
        if (CurrentFilter != null)
        {
            _selectedOperator = CurrentFilter.Operator;
            // Written back in the invariant form that ConvertValue reads.
            _filterValue = Convert.ToString(CurrentFilter.Value, CultureInfo.InvariantCulture);
            _filterValue2 = Convert.ToString(CurrentFilter.Value2, CultureInfo.InvariantCulture);
        }
        else
        {
            // Each default is the first entry of its type's operator list: Contains for strings,
            // Equals for bool, numeric, date and other types.
            _selectedOperator = IsStringType() ? SbFilterOperator.Contains : SbFilterOperator.Equals;
            _filterValue = null;
            _filterValue2 = null;
        }
    }

    private void ToggleMenu()
    {
        IsOpen = !IsOpen;
    }

    private string GetTriggerClass()
    {
        return $"sb-filter-menu__trigger {(HasActiveFilter ? "sb-filter-menu__trigger--active" : "")}";
    }

    private void Close()
    {
        IsOpen = false;
    }

    private async Task ApplyFilter()
    {
        if (string.IsNullOrEmpty(Field))
        {
            Close();
            return;
        }

        SbFilter? newFilter = null;

        // A value operator with empty text builds no filter, so Apply reports null and the parent
        // receives a cleared filter. For Between, an empty second value becomes null.
        if (!IsNullOperator(_selectedOperator) && !string.IsNullOrEmpty(_filterValue))
        {
            var value = ConvertValue(_filterValue);
            object? value2 = _selectedOperator == SbFilterOperator.Between ? ConvertValue(_filterValue2) : null;
            newFilter = new SbFilter(Field, _selectedOperator, value, value2);
        }
        else if (IsNullOperator(_selectedOperator))
        {
            // IsNull and IsNotNull don't need a value
            newFilter = new SbFilter(Field, _selectedOperator);
        }

        // The parent is notified before the menu closes; if its handler throws, Close is not
        // reached.
        await OnFilterChanged.InvokeAsync(newFilter);
        Close();
    }

    private async Task ClearFilter()
    {
        // The fields are reset here because OnParametersSet resyncs only when CurrentFilter
        // actually changes.
        _filterValue = null;
        _filterValue2 = null;
        _selectedOperator = IsStringType() ? SbFilterOperator.Contains : SbFilterOperator.Equals;
        await OnFilterChanged.InvokeAsync(null);
        Close();
    }

    /// <summary>
    /// Parsing uses the invariant culture, the form in which number and date inputs send their
    /// values. Any parse failure, or a type not listed, returns the raw string, so the filter may
    /// carry a string value for a numeric or date column.
    /// </summary>
    private object? ConvertValue(string? value)
    {
        if (string.IsNullOrEmpty(value)) return null;

        try
        {
            // For an int column "42" gives a boxed 42, while "4.2" throws inside int.Parse and the
            // catch returns "4.2" unchanged.
            var underlyingType = Nullable.GetUnderlyingType(FieldType) ?? FieldType;
            var invariant = CultureInfo.InvariantCulture;

            if (underlyingType == typeof(int)) return int.Parse(value, invariant);
            if (underlyingType == typeof(long)) return long.Parse(value, invariant);
            if (underlyingType == typeof(decimal)) return decimal.Parse(value, invariant);
            if (underlyingType == typeof(double)) return double.Parse(value, invariant);
            if (underlyingType == typeof(float)) return float.Parse(value, invariant);
            if (underlyingType == typeof(DateTime)) return DateTime.Parse(value, invariant);
            if (underlyingType == typeof(DateOnly)) return DateOnly.Parse(value, invariant);
            // bool.Parse ignores case, so "True" and "true" both work; any other text falls
            // through to the catch.
            if (underlyingType == typeof(bool)) return bool.Parse(value);

            return value;
        }
        catch
        {
            return value;
        }
    }

    private bool IsStringType()
    {
        var underlyingType = Nullable.GetUnderlyingType(FieldType) ?? FieldType;
        return underlyingType == typeof(string);
    }

    /// <summary>
    /// Only these five types count; short, byte and any others get the general operator list and a
    /// text input.
    /// </summary>
    private bool IsNumericType()
    {
        var underlyingType = Nullable.GetUnderlyingType(FieldType) ?? FieldType;
        return underlyingType == typeof(int) ||
               underlyingType == typeof(long) ||
               underlyingType == typeof(decimal) ||
               underlyingType == typeof(double) ||
               underlyingType == typeof(float);
    }

    private bool IsDateType()
    {
        var underlyingType = Nullable.GetUnderlyingType(FieldType) ?? FieldType;
        return underlyingType == typeof(DateTime) || underlyingType == typeof(DateOnly);
    }

    private bool IsBoolType()
    {
        var underlyingType = Nullable.GetUnderlyingType(FieldType) ?? FieldType;
        return underlyingType == typeof(bool);
    }

    private bool IsNullOperator(SbFilterOperator op)
    {
        return op == SbFilterOperator.IsNull || op == SbFilterOperator.IsNotNull;
    }

    /// <summary>
    /// The type checks run in order, bool first. A bool column is offered no null operator, so its
    /// value select always shows. Types outside string, bool, numeric and date get Equals,
    /// NotEquals, Contains and the two null checks.
    /// </summary>
    private IEnumerable<SbFilterOperator> GetAvailableOperators()
    {
        if (IsBoolType())
        {
            return [SbFilterOperator.Equals, SbFilterOperator.NotEquals];
        }

        if (IsStringType())
        {
            return [SbFilterOperator.Contains, SbFilterOperator.Equals, SbFilterOperator.NotEquals,
                   SbFilterOperator.StartsWith, SbFilterOperator.EndsWith, SbFilterOperator.IsNull, SbFilterOperator.IsNotNull];
        }

        if (IsNumericType() || IsDateType())
        {
            return [SbFilterOperator.Equals, SbFilterOperator.NotEquals, SbFilterOperator.GreaterThan,
                   SbFilterOperator.GreaterThanOrEqual, SbFilterOperator.LessThan, SbFilterOperator.LessThanOrEqual,
                   SbFilterOperator.Between, SbFilterOperator.IsNull, SbFilterOperator.IsNotNull];
        }

        return [SbFilterOperator.Equals, SbFilterOperator.NotEquals, SbFilterOperator.Contains, SbFilterOperator.IsNull, SbFilterOperator.IsNotNull];
    }

    /// <summary>
    /// Any operator not listed falls back to its enum name.
    /// </summary>
    private string GetOperatorLabel(SbFilterOperator op) => op switch
    {
        SbFilterOperator.Equals => L["FilterEquals"].Value ?? "Equals",
        SbFilterOperator.NotEquals => L["FilterNotEquals"].Value ?? "Not equals",
        SbFilterOperator.Contains => L["FilterContains"].Value ?? "Contains",
        SbFilterOperator.StartsWith => L["FilterStartsWith"].Value ?? "Starts with",
        SbFilterOperator.EndsWith => L["FilterEndsWith"].Value ?? "Ends with",
        SbFilterOperator.GreaterThan => L["FilterGreaterThan"].Value ?? "Greater than",
        SbFilterOperator.GreaterThanOrEqual => L["FilterGreaterThanOrEqual"].Value ?? "Greater than or equal",
        SbFilterOperator.LessThan => L["FilterLessThan"].Value ?? "Less than",
        SbFilterOperator.LessThanOrEqual => L["FilterLessThanOrEqual"].Value ?? "Less than or equal",
        SbFilterOperator.Between => L["FilterBetween"].Value ?? "Between",
        SbFilterOperator.In => L["FilterInList"].Value ?? "In list",
        SbFilterOperator.IsNull => L["FilterIsEmpty"].Value ?? "Is empty",
        SbFilterOperator.IsNotNull => L["FilterIsNotEmpty"].Value ?? "Is not empty",
        _ => op.ToString()
    };

    /// <summary>
    /// For FilterTemplate use: stores text exactly as the default inputs do, so ApplyFilter parses
    /// it through ConvertValue. Passing one argument clears the second bound, and neither this nor
    /// SetOperator re-renders by itself.
    /// </summary>
    public void SetFilterValue(string? value, string? value2 = null)
    {
        _filterValue = value;
        _filterValue2 = value2;
    }

    /// <summary>
    /// Any operator is accepted, even one missing from GetAvailableOperators; a null operator makes
    /// ApplyFilter ignore the stored values.
    /// </summary>
    public void SetOperator(SbFilterOperator op)
    {
        _selectedOperator = op;
    }
}
