using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Localization;
using ValdeRa.VelneNix.Utilities.DateUtils;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// Date range picker component with shadcn-style calendar UI, preset buttons, and RTL support for Arabic/Persian.
/// Supports clicking to select start and end dates.
/// </summary>
public class SbDateRangePicker : ComponentBase, IDisposable
{
    #region JS Interop & Reference
    
    private ElementReference _anchorRef;
    private DotNetObjectReference<SbDateRangePicker>? _dotNetRef;
    
    #endregion
    
    #region Fields

    [Inject] private IStringLocalizer<VelneNixResource> L { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

    // State
    private bool _isOpen;
    private DateTime _displayMonth;
    private DateTime _rightDisplayMonth;

    // Cache
    private CultureInfo _culture = CultureInfo.CurrentUICulture;
    private string[] _dayNames = [];
    private bool _isRtl;
    private bool _shouldFlip; // Popover flip state
    private List<DateTime> _leftCalendarDays = new();
    private List<DateTime> _rightCalendarDays = new();
    
    // Selection state for two-click selection
    private DateTime? _startDate;
    private DateTime? _endDate;
    private bool _selectingStart = true;
    private DateTime? _hoverDate; // For preview range highlighting
    
    // Preset select value (reset after each selection)
    private string _presetSelectValue = "";

    #endregion

    #region Parameters
    /// <summary>
    /// Gets or sets the current date range as a DateRange object.
    /// </summary>
    [Parameter]
    public SbDateRange? Value { get; set; }

    /// <summary>
    /// Event callback when date range changes.
    /// </summary>
    [Parameter] 
    public EventCallback<SbDateRange?> ValueChanged { get; set; }

    /// <summary>
    /// Gets or sets the calendar system to use.
    /// </summary>
    [Parameter] 
    public SbCalendarSystem? CalendarSystem { get; set; }

    /// <summary>
    /// Gets or sets the minimum allowable date.
    /// </summary>
    [Parameter] 
    public DateOnly? Min { get; set; }

    /// <summary>
    /// Gets or sets the maximum allowable date.
    /// </summary>
    [Parameter] 
    public DateOnly? Max { get; set; }

    /// <summary>
    /// Gets or sets whether weekends should be disabled.
    /// </summary>
    [Parameter] 
    public bool DisableWeekends { get; set; }

    /// <summary>
    /// Gets or sets a function to determine if a date should be disabled.
    /// </summary>
    [Parameter] 
    public Func<DateOnly, bool>? IsDateDisabled { get; set; }

    /// <summary>
    /// Gets or sets whether clear button is shown.
    /// </summary>
    [Parameter] 
    public bool Clearable { get; set; } = true;

    /// <summary>
    /// Gets or sets whether preset buttons are shown.
    /// </summary>
    [Parameter] 
    public bool ShowPresets { get; set; } = true;

    /// <summary>
    /// Gets or sets the format string for date display.
    /// </summary>
    [Parameter] 
    public string? Format { get; set; }

    /// <summary>
    /// Gets or sets the placeholder text.
    /// </summary>
    [Parameter] 
    public string? Placeholder { get; set; }

    /// <summary>
    /// Gets or sets whether the picker is disabled.
    /// </summary>
    [Parameter] 
    public bool Disabled { get; set; }
    
    /// <summary>
    /// Gets or sets the HTML id attribute.
    /// </summary>
    [Parameter] 
    public string? Id { get; set; }
    
    /// <summary>
    /// Gets or sets the CSS class for a wrapper element.
    /// </summary>
    [Parameter] 
    public string? Class { get; set; }
    
    /// <summary>
    /// Gets or sets the inline style for a wrapper element.
    /// </summary>
    [Parameter] 
    public string? Style { get; set; }
    
    /// <summary>
    /// Gets or sets the label text.
    /// </summary>
    [Parameter] 
    public string? Label { get; set; }
    
    /// <summary>
    /// Gets or sets whether the field is required.
    /// </summary>
    [Parameter] 
    public bool Required { get; set; }
    #endregion

    #region Computed Properties
    /// <summary>
    /// A value with only one end set still counts as present, so it is displayed and can be
    /// cleared.
    /// </summary>
    private bool HasValue => Value?.Start.HasValue == true || Value?.End.HasValue == true;
    private string DropdownClass => _shouldFlip
        ? "sb-daterangepicker__dropdown sb-daterangepicker__dropdown--flip-up"
        : "sb-daterangepicker__dropdown";

    /// <summary>
    /// Gets the effective calendar system based on the parameter or the current culture.
    /// </summary>
    private SbCalendarSystem EffectiveCalendarSystem => 
        CalendarSystem ?? SbCalendarHelper.GetCalendarSystemFromCulture(CultureInfo.CurrentUICulture);
    #endregion

    #region Lifecycle Methods
    /// <summary>
    /// Invoked when the component is initialized.
    /// </summary>
    protected override void OnInitialized()
    {
        // The culture must be resolved first, because month starts and month arithmetic use its
        // calendar.
        UpdateCulture();
        InitializeDisplayMonths();
    }
    
    /// <summary>
    /// Invoked when component parameters are set.
    /// </summary>
    protected override void OnParametersSet()
    {
        UpdateCulture();
        // Every parameter update, including a parent re-render while the dropdown is open,
        // replaces the pending selection with the committed Value.
        _startDate = Value?.Start.HasValue == true ? SbCalendarHelper.ToDateTime(Value.Start.Value) : null;
        _endDate = Value?.End.HasValue == true ? SbCalendarHelper.ToDateTime(Value.End.Value) : null;
        UpdateCalendarDays();
    }
    #endregion

    #region Rendering
    /// <summary>
    /// Builds the component markup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-daterangepicker " + Class);
        builder.AddAttribute(2, "style", Style);
        builder.AddElementReferenceCapture(3, element => _anchorRef = element);

        // Label
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "sb-daterangepicker__label");
            builder.AddAttribute(6, "for", Id);
            builder.AddContent(7, Label);
            if (Required)
            {
                builder.AddMarkupContent(8, "<span class=\"sb-daterangepicker__required\" aria-hidden=\"true\">*</span>");
            }
            builder.CloseElement();
        }

        // Trigger
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "sb-daterangepicker__trigger " + (Disabled ? "sb-daterangepicker__trigger--disabled" : ""));
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));

        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", HasValue ? "sb-daterangepicker__value" : "sb-daterangepicker__placeholder");
        // An explicit Placeholder wins over the localized default.
        builder.AddContent(14, HasValue ? GetDisplayText() : Placeholder ?? L["SelectDateRange_Placeholder"].Value);
        builder.CloseElement();

        if (Clearable && HasValue && !Disabled)
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "sb-daterangepicker__clear");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            // Stopping propagation keeps the clear click from also reaching the trigger's Toggle
            // handler and opening the dropdown.
            builder.AddEventStopPropagationAttribute(19, "onclick", true);
            builder.AddAttribute(20, "aria-label", L["ClearDates"].Value);
            builder.OpenComponent<SbIcon>(21);
            builder.AddComponentParameter(22, "Name", "x");
            builder.AddComponentParameter(23, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "sb-daterangepicker__icon");
        builder.OpenComponent<SbIcon>(26);
        builder.AddComponentParameter(27, "Name", "calendar");
        builder.AddComponentParameter(28, "Size", SbSize.Sm);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // Dropdown
        if (_isOpen)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", DropdownClass);
            builder.AddAttribute(31, "dir", _isRtl ? "rtl" : "ltr");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "sb-daterangepicker__calendars");

            // Left calendar
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "sb-daterangepicker__calendar");

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "sb-daterangepicker__header");

            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "type", "button");
            builder.AddAttribute(40, "class", "sb-daterangepicker__nav-btn");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousMonth));
            builder.AddAttribute(42, "aria-label", "Previous month");
            // In RTL the arrows are swapped so each one points in its visual direction of travel.
            builder.AddContent(43, _isRtl ? "▶" : "◀");
            builder.CloseElement();

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "sb-daterangepicker__title");
            builder.AddContent(47, GetMonthYearText(_displayMonth));
            builder.CloseElement();

            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "type", "button");
            // This extra next button sits in the left header and carries a mobile modifier class,
            // separate from the right calendar's next button.
            builder.AddAttribute(51, "class", "sb-daterangepicker__nav-btn sb-daterangepicker__nav-btn--mobile");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextMonth));
            builder.AddAttribute(53, "aria-label", "Next month");
            builder.AddContent(54, _isRtl ? "◀" : "▶");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "sb-daterangepicker__day-names");
            foreach (var dayName in _dayNames)
            {
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "sb-daterangepicker__day-name");
                builder.AddAttribute(60, "title", dayName);
                builder.AddContent(61, GetDisplayDayName(dayName));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "sb-daterangepicker__days");
            foreach (var day in _leftCalendarDays)
            {
                // Only month numbers are compared. This is enough to tell the leading and trailing
                // padding days from the grid's own month, because these come from adjacent months.
                var isCurrentMonth = SbCalendarHelper.GetMonth(day, _culture) == SbCalendarHelper.GetMonth(_displayMonth, _culture);
                builder.OpenElement(65, "button");
                builder.AddAttribute(66, "type", "button");
                builder.AddAttribute(67, "class", GetDayClass(day, isCurrentMonth));
                builder.AddAttribute(68, "disabled", IsDayDisabled(day));
                // foreach gives each iteration its own day variable, so each closure selects its
                // own date.
                builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectDay(day)));
                builder.AddAttribute(70, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDayHover(day)));
                builder.AddContent(71, SbCalendarHelper.GetDayOfMonth(day, _culture));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // Right calendar
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "sb-daterangepicker__calendar");

            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "sb-daterangepicker__header");
            // An empty div fills the spot that the previous button holds in the left header, so
            // the title lands in the same position on both calendars.
            builder.AddMarkupContent(77, "<div></div>");

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "sb-daterangepicker__title");
            builder.AddContent(80, GetMonthYearText(_rightDisplayMonth));
            builder.CloseElement();

            builder.OpenElement(82, "button");
            builder.AddAttribute(83, "type", "button");
            builder.AddAttribute(84, "class", "sb-daterangepicker__nav-btn");
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextMonth));
            builder.AddAttribute(86, "aria-label", "Next month");
            builder.AddContent(87, _isRtl ? "◀" : "▶");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "sb-daterangepicker__day-names");
            foreach (var dayName in _dayNames)
            {
                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "sb-daterangepicker__day-name");
                builder.AddAttribute(93, "title", dayName);
                builder.AddContent(94, GetDisplayDayName(dayName));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "sb-daterangepicker__days");
            foreach (var day in _rightCalendarDays)
            {
                var isCurrentMonth = SbCalendarHelper.GetMonth(day, _culture) == SbCalendarHelper.GetMonth(_rightDisplayMonth, _culture);
                builder.OpenElement(98, "button");
                builder.AddAttribute(99, "type", "button");
                builder.AddAttribute(100, "class", GetDayClass(day, isCurrentMonth));
                builder.AddAttribute(101, "disabled", IsDayDisabled(day));
                builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectDay(day)));
                builder.AddAttribute(103, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDayHover(day)));
                builder.AddContent(104, SbCalendarHelper.GetDayOfMonth(day, _culture));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();

            // Presets
            if (ShowPresets)
            {
                builder.OpenElement(105, "div");
                builder.AddAttribute(106, "class", "sb-daterangepicker__presets");
                builder.OpenElement(107, "select");
                builder.AddAttribute(108, "class", "sb-daterangepicker__preset-select");
                builder.AddAttribute(109, "value", _presetSelectValue);
                builder.AddAttribute(110, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPresetSelectChanged));

                builder.OpenElement(111, "option");
                // The empty value marks the heading option, which OnPresetSelectChanged ignores.
                builder.AddAttribute(112, "value");
                builder.AddContent(113, L["DateRangePreset_QuickRange"].Value);
                builder.CloseElement();

                builder.OpenElement(115, "option");
                builder.AddAttribute(116, "value", "0");
                builder.AddContent(117, L["DateRangePreset_Today"].Value);
                builder.CloseElement();

                builder.OpenElement(119, "option");
                builder.AddAttribute(120, "value", "7");
                builder.AddContent(121, L["DateRangePreset_Last7Days"].Value);
                builder.CloseElement();

                builder.OpenElement(123, "option");
                builder.AddAttribute(124, "value", "30");
                builder.AddContent(125, L["DateRangePreset_Last30Days"].Value);
                builder.CloseElement();

                builder.OpenElement(127, "option");
                builder.AddAttribute(128, "value", "90");
                builder.AddContent(129, L["DateRangePreset_Last90Days"].Value);
                builder.CloseElement();

                builder.OpenElement(131, "option");
                builder.AddAttribute(132, "value", "this_month");
                builder.AddContent(133, L["DateRangePreset_ThisMonth"].Value);
                builder.CloseElement();

                builder.OpenElement(135, "option");
                builder.AddAttribute(136, "value", "last_month");
                builder.AddContent(137, L["DateRangePreset_LastMonth"].Value);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // Footer
            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "sb-daterangepicker__footer");

            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "sb-daterangepicker__selection");
            if (_startDate.HasValue || _endDate.HasValue)
            {
                builder.OpenElement(142, "span");
                builder.AddContent(143, GetSelectionText());
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "sb-daterangepicker__actions");

            builder.OpenElement(147, "button");
            builder.AddAttribute(148, "type", "button");
            builder.AddAttribute(149, "class", "sb-daterangepicker__cancel");
            builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddContent(151, L["Cancel"].Value);
            builder.CloseElement();

            builder.OpenElement(153, "button");
            builder.AddAttribute(154, "type", "button");
            builder.AddAttribute(155, "class", "sb-daterangepicker__apply");
            // Apply stays disabled until both ends are chosen. Apply also checks this itself, for
            // calls that bypass the button.
            builder.AddAttribute(156, "disabled", !_startDate.HasValue || !_endDate.HasValue);
            builder.AddAttribute(157, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
            builder.AddContent(158, L["Apply"].Value);
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }
    #endregion

    #region Calculations
    /// <summary>
    /// Updates culture-specific cached values.
    /// </summary>
    private void UpdateCulture()
    {
        var calendarSystem = EffectiveCalendarSystem;
        _culture = SbCalendarHelper.GetCulture(calendarSystem);
        _isRtl = SbCalendarHelper.IsRtl(calendarSystem);
        // Day names start from the culture's first day of week, matching the grid built in
        // UpdateCalendarDays.
        _dayNames = SbCalendarHelper.GetDayNames(
            _culture, 
            _culture.DateTimeFormat.FirstDayOfWeek
        );
    }
    
    /// <summary>
    /// Initializes the display months based on current value.
    /// </summary>
    private void InitializeDisplayMonths()
    {
        // Left calendar shows start date's month or today's month
        _displayMonth = Value?.Start.HasValue == true 
            ? SbCalendarHelper.GetMonthStart(SbCalendarHelper.ToDateTime(Value.Start.Value), _culture)
            : SbCalendarHelper.GetMonthStart(DateTime.Today, _culture);
        
        // Right calendar shows next month
        _rightDisplayMonth = _culture.DateTimeFormat.Calendar.AddMonths(_displayMonth, 1);
        
        UpdateCalendarDays();
    }
    #endregion

    #region Computations
    /// <summary>
    /// Updates the cached calendar days.
    /// </summary>
    private void UpdateCalendarDays()
    {
        _leftCalendarDays = SbCalendarHelper.GetMonthViewDays(
            _displayMonth,
            _culture,
            _culture.DateTimeFormat.FirstDayOfWeek
        ).ToList();
        
        _rightCalendarDays = SbCalendarHelper.GetMonthViewDays(
            _rightDisplayMonth,
            _culture,
            _culture.DateTimeFormat.FirstDayOfWeek
        ).ToList();
    }
    #endregion

    #region Text & Styling Methods
    /// <summary>
    /// Gets the display text for the value.
    /// </summary>
    private string GetDisplayText()
    {
        // A missing end is shown as "...", so a half-open value still renders as "start - ...".
        if (Value == null || (!Value.Start.HasValue && !Value.End.HasValue))
            return "";
        
        var start = Value.Start.HasValue 
            ? SbCalendarHelper.FormatDate(SbCalendarHelper.ToDateTime(Value.Start.Value), Format, _culture) 
            : "...";
        var end = Value.End.HasValue 
            ? SbCalendarHelper.FormatDate(SbCalendarHelper.ToDateTime(Value.End.Value), Format, _culture) 
            : "...";
        
        return $"{start} - {end}";
    }
    
    /// <summary>
    /// Gets the selection summary text.
    /// </summary>
    private string GetSelectionText()
    {
        var start = _startDate.HasValue 
            ? SbCalendarHelper.FormatDate(_startDate.Value, Format, _culture) 
            : "...";
        var end = _endDate.HasValue 
            ? SbCalendarHelper.FormatDate(_endDate.Value, Format, _culture) 
            : "...";
        
        return $"{start} - {end}";
    }

    /// <summary>
    /// Gets the Year and Month text.
    /// </summary>
    private string GetMonthYearText(DateTime month)
    {
        return $"{SbCalendarHelper.GetMonthName(month, _culture)} {SbCalendarHelper.GetYear(month, _culture)}";
    }

    /// <summary>
    /// Gets the display day name. Uses short form for Arabic/Persian.
    /// </summary>
    private string GetDisplayDayName(string dayName)
    {
        // In RTL the header shows only the first character of each day name. The full name stays
        // in the title attribute.
        return (_isRtl && !string.IsNullOrEmpty(dayName)) ? dayName[..1] : dayName;
    }

    /// <summary>
    /// Gets the CSS class for a day cell.
    /// </summary>
    private string GetDayClass(DateTime day, bool isCurrentMonth)
    {
        var classes = new List<string> { "sb-daterangepicker__day" };

        if (!isCurrentMonth)
            classes.Add("sb-daterangepicker__day--other-month");

        // Only the date parts are compared, so any time component on the stored dates does not
        // affect matching.
        var isStart = _startDate.HasValue && day.Date == _startDate.Value.Date;
        var isEnd = _endDate.HasValue && day.Date == _endDate.Value.Date;
        var isInRange = IsInRange(day);
        var isPreview = IsInPreviewRange(day);
        // Today is taken from the local clock on each render.
        var isToday = day.Date == DateTime.Today;

        if (isStart) classes.Add("sb-daterangepicker__day--start");
        if (isEnd) classes.Add("sb-daterangepicker__day--end");
        if (isInRange) classes.Add("sb-daterangepicker__day--in-range");
        // Preview styling is suppressed on cells already styled as in range, so the two highlight
        // classes never stack.
        if (isPreview && !isInRange) classes.Add("sb-daterangepicker__day--preview");
        if (isToday) classes.Add("sb-daterangepicker__day--today");
        if (IsDayDisabled(day)) classes.Add("sb-daterangepicker__day--disabled");

        return string.Join(" ", classes);
    }
    
    /// <summary>
    /// Checks if a day is within the selected range.
    /// </summary>
    private bool IsInRange(DateTime day)
    {
        if (!_startDate.HasValue || !_endDate.HasValue) return false;
        // Both bounds are exclusive, so the start and end cells get only their own start and end
        // classes. A one-day range has no in-range cells.
        return day.Date > _startDate.Value.Date && day.Date < _endDate.Value.Date;
    }
    
    /// <summary>
    /// Checks if a day is in the preview range (hovering).
    /// </summary>
    private bool IsInPreviewRange(DateTime day)
    {
        // The preview applies only while a start is chosen and the end is still open. Once both
        // ends are set, IsInRange takes over.
        if (!_startDate.HasValue || _endDate.HasValue || !_hoverDate.HasValue) return false;
        
        var start = _startDate.Value.Date;
        var hover = _hoverDate.Value.Date;
        
        // Preview from start to hover, handling reverse direction
        if (hover < start)
        {
            (start, hover) = (hover, start);
        }
        
        return day.Date >= start && day.Date <= hover;
    }

    /// <summary>
    /// Checks if a day is disabled.
    /// </summary>
    private bool IsDayDisabled(DateTime day)
    {
        var dateOnly = SbCalendarHelper.ToDateOnly(day);
        
        // Min and Max are inclusive, so days equal to the bounds stay selectable.
        if (Min.HasValue && dateOnly < Min.Value) return true;
        if (Max.HasValue && dateOnly > Max.Value) return true;
        // What counts as a weekend is decided by the effective calendar system, not by the
        // culture's first day of week.
        if (DisableWeekends && SbCalendarHelper.IsWeekend(day, EffectiveCalendarSystem)) return true;
        // A null delegate or a false result both leave the day enabled.
        if (IsDateDisabled?.Invoke(dateOnly) == true) return true;
        
        return false;
    }
    #endregion
    
    #region Event Handlers

    /// <summary>
    /// Toggles the dropdown visibility.
    /// </summary>
    private async Task Toggle()
    {
        // A disabled picker never opens. The trigger only changes its CSS class, so this guard is
        // what blocks opening.
        if (Disabled) return;

        _isOpen = !_isOpen;

        if (_isOpen)
        {
            // Reference to this component for JS callback; one serves every open
            _dotNetRef ??= DotNetObjectReference.Create(this);
            // OnClickAway is looked up by name from JS, so renaming that method breaks the
            // callback. _anchorRef is used as the key for the later unregister calls.
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.register", _anchorRef, _dotNetRef, nameof(OnClickAway));
            
            // Initialize selection state
            _startDate = Value?.Start.HasValue == true ? SbCalendarHelper.ToDateTime(Value.Start.Value) : null;
            _endDate = Value?.End.HasValue == true ? SbCalendarHelper.ToDateTime(Value.End.Value) : null;
            // With a committed start, the next click is treated as the end. The two-click flow
            // restarts only when there is no start.
            _selectingStart = _startDate == null;
            _hoverDate = null;
            
            InitializeDisplayMonths();
            
            // Check for flip up requirement
            try
            {
                // If the JS check fails for any reason, the dropdown opens downward instead of
                // failing the toggle.
                _shouldFlip = await JSRuntime.InvokeAsync<bool>("VelneNix.select.shouldFlipUp", _anchorRef, 450);
            }
            catch
            {
                _shouldFlip = false;
            }
            // The flip result arrives after awaited interop calls, so a render is requested
            // explicitly to apply the flip class.
            StateHasChanged();
        }
        else
        {
            // Closing through the trigger removes the click-away registration that was added when
            // the dropdown opened.
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        }
    }
    
    /// <summary>
    /// Handles day selection with two-click logic.
    /// First click: sets start date, second click: sets end date.
    /// </summary>
    private void SelectDay(DateTime day)
    {
        // Disabled days ignore clicks even if the button's disabled attribute is bypassed.
        if (IsDayDisabled(day)) return;
        
        // A click before the current start always restarts the selection from that day, so a
        // stored end is never earlier than its start. A click on the start day itself falls to the
        // else branch and gives a one-day range.
        if (_selectingStart || (_startDate.HasValue && day.Date < _startDate.Value.Date))
        {
            // First click or selected date before start - set as new start date
            _startDate = day;
            _endDate = null;
            _selectingStart = false; // Next click will be end date
        }
        else
        {
            // Second click - set as end date
            _endDate = day;
            _selectingStart = true; // Next click will be start date
        }
        
        // Hover is cleared on every click, so a stale preview does not survive into the next
        // selection step.
        _hoverDate = null; // Clear hover state
    }
    
    /// <summary>
    /// Handles day hover for preview highlighting.
    /// </summary>
    private void OnDayHover(DateTime day)
    {
        // Only set hover state when we're waiting for end date
        if (!_selectingStart && _startDate.HasValue && !_endDate.HasValue)
        {
            // Hover only records a date while an end is awaited, so moving the mouse after a
            // complete selection changes nothing.
            _hoverDate = day;
        }
    }

    /// <summary>
    /// Applies the current selection and closes the dropdown.
    /// </summary>
    private async Task Apply()
    {
        if (!_startDate.HasValue || !_endDate.HasValue) return;
        
        var range = new SbDateRange(
            SbCalendarHelper.ToDateOnly(_startDate.Value),
            SbCalendarHelper.ToDateOnly(_endDate.Value)
        );
        
        // The parent is notified before closing. The new Value then comes back through
        // OnParametersSet and resets the pending dates.
        await ValueChanged.InvokeAsync(range);
        _isOpen = false;
        
        await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
    }
    
    /// <summary>
    /// Cancels the current selection and closes the dropdown.
    /// </summary>
    private async Task Cancel()
    {
        // Closing discards the pending clicks by restoring both dates from the last committed
        // Value.
        _isOpen = false;
        // Reset to original values
        _startDate = Value?.Start.HasValue == true 
            ? SbCalendarHelper.ToDateTime(Value.Start.Value) 
            : null;
        _endDate = Value?.End.HasValue == true 
            ? SbCalendarHelper.ToDateTime(Value.End.Value) 
            : null;
        
        await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
    }

    /// <summary>
    /// Clears the date range value.
    /// </summary>
    private async Task Clear()
    {
        _startDate = null;
        _endDate = null;
        // Clear commits null straight to the parent and does not open or close the dropdown.
        await ValueChanged.InvokeAsync(null);
    }
    
    /// <summary>
    /// Handles dropdown change for preset selection.
    /// </summary>
    private void OnPresetSelectChanged(ChangeEventArgs e)
    {
        var value = e.Value?.ToString() ?? "";
        // The empty-valued heading option selects nothing. Unknown values fall through the switch
        // and only reset the select.
        if (string.IsNullOrEmpty(value)) return; // "Quick Range" option selected
        
        switch (value)
        {
            case "0": SelectPreset(0); break;    // Today
            case "7": SelectPreset(7); break;    // Last 7 days
            case "30": SelectPreset(30); break;  // Last 30 days
            case "90": SelectPreset(90); break;  // Last 90 days
            case "this_month": SelectThisMonth(); break;  // This month
            case "last_month": SelectLastMonth(); break;  // Last month
        }
        
        // Reset dropdown to show "Quick Range" option
        _presetSelectValue = "";
        StateHasChanged();
    }
    
    /// <summary>
    /// Selects a preset range.
    /// </summary>
    private void SelectPreset(int daysBack)
    {
        var today = DateTime.Today;
        // The range includes both ends and today, so a value of 7 selects 7 days, from today - 6,
        // and 0 yields today alone.
        var start = today.AddDays(-Math.Max(daysBack - 1, 0));
        
        _startDate = start;
        _endDate = today;
        
        // Update display months to show range
        _displayMonth = SbCalendarHelper.GetMonthStart(start, _culture);
        _rightDisplayMonth = _culture.DateTimeFormat.Calendar.AddMonths(_displayMonth, 1);
        UpdateCalendarDays();
    }
    
    /// <summary>
    /// Selects this month as range.
    /// </summary>
    private void SelectThisMonth()
    {
        var today = DateTime.Today;
        // This month runs from its first day up to today, not to the month's last day.
        _startDate = SbCalendarHelper.GetMonthStart(today, _culture);
        _endDate = today;
        
        _displayMonth = _startDate.Value;
        _rightDisplayMonth = _culture.DateTimeFormat.Calendar.AddMonths(_displayMonth, 1);
        UpdateCalendarDays();
    }
    
    /// <summary>
    /// Selects last month as range.
    /// </summary>
    private void SelectLastMonth()
    {
        var today = DateTime.Today;
        // The month start of today minus one day is the last day of the previous month. Its own
        // month start is then the first day of that month, in the active calendar system.
        var lastDayOfLastMonth = SbCalendarHelper.GetMonthStart(today, _culture).AddDays(-1);
        var firstDayOfLastMonth = SbCalendarHelper.GetMonthStart(lastDayOfLastMonth, _culture);
        
        _startDate = firstDayOfLastMonth;
        _endDate = lastDayOfLastMonth;
        
        _displayMonth = firstDayOfLastMonth;
        _rightDisplayMonth = _culture.DateTimeFormat.Calendar.AddMonths(_displayMonth, 1);
        UpdateCalendarDays();
    }

    /// <summary>
    /// Navigates to the previous month.
    /// </summary>
    private void PreviousMonth()
    {
        _displayMonth = _culture.DateTimeFormat.Calendar.AddMonths(_displayMonth, -1);
        _rightDisplayMonth = _culture.DateTimeFormat.Calendar.AddMonths(_displayMonth, 1);
        UpdateCalendarDays();
    }

    /// <summary>
    /// Navigates to the next month.
    /// </summary>
    private void NextMonth()
    {
        _displayMonth = _culture.DateTimeFormat.Calendar.AddMonths(_displayMonth, 1);
        // Only the left month moves by one. The right month is rederived from it so the two
        // calendars stay adjacent.
        _rightDisplayMonth = _culture.DateTimeFormat.Calendar.AddMonths(_displayMonth, 1);
        UpdateCalendarDays();
    }
    #endregion
    
    #region JS Interop Methods
    /// <summary>
    /// JS Callback for click outside.
    /// </summary>
    [JSInvokable]
    public async Task OnClickAway()
    {
        // The guard makes repeated click-away callbacks harmless once the dropdown is closed.
        // InvokeAsync marshals the render onto the renderer's context.
        if (_isOpen)
        {
            _isOpen = false;
            await InvokeAsync(StateHasChanged);
        }
    }
    #endregion
    
    #region Resource Management
    /// <summary>
    /// Disposes component resources.
    /// </summary>
    public void Dispose()
    {
        // Removes the click-away registration, which a click-away close leaves in place, and
        // releases the .NET reference handed to JS when the dropdown was opened.
        if (_dotNetRef != null) _ = JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        _dotNetRef?.Dispose();
    }
    #endregion
}
