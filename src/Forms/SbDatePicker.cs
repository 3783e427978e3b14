/*
 * Renders a date field whose dropdown calendar binds through Value and ValueChanged. It can show a
 * day grid, a month list or a year range. OnParametersSet copies Value into _selectedDate, moves
 * the shown month to it and rebuilds the day grid, all in the calendar of the effective culture.
 * Toggle opens the dropdown, registers a script click-away listener tied to the root element, and
 * asks script whether to open upward. Picking a day raises ValueChanged and closes the dropdown.
 * OnClickAway lets script close it from outside, and Dispose releases the script registration and
 * reference.
 */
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
/// DatePicker component with monthly calendar view, custom calendar support, and RTL/LTR layout.
/// </summary>
public class SbDatePicker : ComponentBase, IDisposable
{
    /// <summary>
    /// Gets or sets the bound DateOnly value.
    /// </summary>
    [Parameter]
    public DateOnly? Value { get; set; }

    /// <summary>
    /// Gets or sets the callback for two-way binding.
    /// </summary>
    [Parameter]
    public EventCallback<DateOnly?> ValueChanged { get; set; }

    /// <summary>
    /// Gets or sets the calendar system to use (Gregorian or Jalali).
    /// </summary>
    [Parameter]
    public SbCalendarSystem? CalendarSystem { get; set; }

    /// <summary>
    /// Gets or sets the minimum selectable date.
    /// </summary>
    [Parameter]
    public DateOnly? Min { get; set; }

    /// <summary>
    /// Gets or sets the maximum selectable date.
    /// </summary>
    [Parameter]
    public DateOnly? Max { get; set; }

    /// <summary>
    /// Gets or sets whether weekend dates should be disabled.
    /// </summary>
    [Parameter]
    public bool DisableWeekends { get; set; }

    /// <summary>
    /// Gets or sets a delegate to determine if a specific date should be disabled.
    /// </summary>
    [Parameter]
    public Func<DateOnly, bool>? IsDateDisabled { get; set; }

    /// <summary>
    /// Gets or sets the date format string.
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
    /// Gets or sets whether the clear button is shown when a date is selected.
    /// </summary>
    [Parameter]
    public bool Clearable { get; set; } = true;

    /// <summary>
    /// Gets or sets additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional CSS style.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Gets or sets the label text.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Supplies the default placeholder and the clear button's aria-label; the nav buttons and the
    /// Today button use fixed English text instead.
    /// </summary>
    [Inject]
    private IStringLocalizer<VelneNixResource> L { get; set; } = default!;

    /// <summary>
    /// Used only for the "VelneNix." script functions: click-away register and unregister, and the
    /// flip-up check.
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// Recomputed from the effective calendar system on init and on every parameter set; all month
    /// and year arithmetic, month names and day numbers go through this culture's calendar rather
    /// than the Gregorian one.
    /// </summary>
    private CultureInfo _culture = CultureInfo.CurrentUICulture;
    /// <summary>
    /// Day headers, ordered from the culture's FirstDayOfWeek, so they line up with the columns of
    /// _calendarDays.
    /// </summary>
    private string[] _dayNames = Array.Empty<string>();
    /// <summary>
    /// Root div of the component, passed to script both as the click-away boundary and for
    /// measuring whether to flip up.
    /// </summary>
    private ElementReference _anchorRef;
    /// <summary>
    /// Created on the first open, reused for later opens and disposed only in Dispose.
    /// </summary>
    private DotNetObjectReference<SbDatePicker>? _dotNetRef;
    private bool _isOpen;
    /// <summary>
    /// Start of the month being shown, read through _culture's calendar; changed by navigation,
    /// month or year picks, opening, and any parameter set that carries a Value.
    /// </summary>
    private DateTime _displayMonth;
    /// <summary>
    /// Local copy of the bound value. SelectDay sets it before the parent answers, and the next
    /// OnParametersSet overwrites it from Value.
    /// </summary>
    private DateTime? _selectedDate;
    /// <summary>
    /// Grid cells for the shown month, including the leading and trailing days outside it; must be
    /// rebuilt through UpdateCalendarDays whenever _displayMonth changes in Days view.
    /// </summary>
    private List<DateTime> _calendarDays = new();
    private bool _isRtl;
    private ViewMode _viewMode = ViewMode.Days;
    /// <summary>
    /// Result of the last flip-up check, kept until the next open.
    /// </summary>
    private bool _shouldFlip;

    /// <summary>
    /// The title button cycles through these in declared order, wrapping from Years back to Days.
    /// </summary>
    private enum ViewMode
    {
        Days,
        Months,
        Years
    }

    private bool HasValue => Value.HasValue;

    private string DropdownClass => _shouldFlip
        ? "sb-datepicker__dropdown sb-datepicker__dropdown--flip-up"
        : "sb-datepicker__dropdown";

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diff can match frames between
    /// renders; new frames need new constant numbers, not numbers computed at run time or reused
    /// from another position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-datepicker " + Class);
        builder.AddAttribute(2, "style", Style);
        // Captured on every render so _anchorRef is valid by the time Toggle passes it to script.
        builder.AddElementReferenceCapture(3, reference => _anchorRef = reference);

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "sb-datepicker__label");
            builder.AddContent(6, Label);
            builder.CloseElement();
        }

        // Trigger
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "sb-datepicker__trigger " + (Disabled ? "sb-datepicker__trigger--disabled" : ""));
        // Bound even when Disabled; Toggle itself returns early in that case.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));

        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", HasValue ? "sb-datepicker__value" : "sb-datepicker__placeholder");
        // With no value, a blank or missing Placeholder falls back to the localized text only when
        // it is null, not when it is empty.
        builder.AddContent(12, HasValue ? GetDisplayText() : Placeholder ?? (string)L["SelectDate_Placeholder"]);
        builder.CloseElement();

        if (Clearable && HasValue && !Disabled)
        {
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "sb-datepicker__clear");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            // Keeps the clear click from bubbling to the trigger's onclick, which would otherwise
            // also toggle the dropdown.
            builder.AddEventStopPropagationAttribute(17, "onclick", true);
            builder.AddAttribute(18, "aria-label", (string)L["ClearDate"]);
            builder.OpenComponent<SbIcon>(19);
            builder.AddComponentParameter(20, "Name", "x");
            builder.AddComponentParameter(21, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "sb-datepicker__icon");
        builder.OpenComponent<SbIcon>(24);
        builder.AddComponentParameter(25, "Name", "calendar");
        builder.AddComponentParameter(26, "Size", SbSize.Sm);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        if (_isOpen)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", DropdownClass);
            // RTL flips the layout direction, so the arrow glyphs below are swapped to keep
            // "previous" pointing toward the start edge.
            builder.AddAttribute(29, "dir", _isRtl ? "rtl" : "ltr");

            // Header
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "sb-datepicker__header");

            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "type", "button");
            builder.AddAttribute(34, "class", "sb-datepicker__nav-btn");
            // Month navigation works in every view; in Months or Years view it changes the title
            // and the highlighted month or year while the rebuilt grid stays hidden.
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousMonth));
            builder.AddAttribute(36, "aria-label", "Previous month");
            builder.AddContent(37, _isRtl ? "▶" : "◀");
            builder.CloseElement();

            builder.AddMarkupContent(38, "\n                ");

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "sb-datepicker__title");
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "class", "sb-datepicker__month-year");
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMonthView));
            builder.AddContent(45, GetMonthYearText());
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(46, "\n                ");

            builder.OpenElement(47, "button");
            builder.AddAttribute(48, "type", "button");
            builder.AddAttribute(49, "class", "sb-datepicker__nav-btn");
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextMonth));
            builder.AddAttribute(51, "aria-label", "Next month");
            builder.AddContent(52, _isRtl ? "◀" : "▶");
            builder.CloseElement();

            builder.CloseElement();

            if (_viewMode == ViewMode.Days)
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "sb-datepicker__day-names");
                foreach (var dayName in _dayNames)
                {
                    builder.OpenElement(55, "div");
                    builder.AddAttribute(56, "class", "sb-datepicker__day-name");
                    builder.AddAttribute(57, "title", dayName);
                    builder.AddContent(58, GetDisplayDayName(dayName));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "sb-datepicker__days");
                foreach (var day in _calendarDays)
                {
                    // Compares month and year in the culture's calendar, so in a Jalali grid a
                    // cell belongs to the current month by its Jalali month, not its Gregorian
                    // one.
                    var isCurrentMonth = SbCalendarHelper.GetMonth(day, _culture) == SbCalendarHelper.GetMonth(_displayMonth, _culture)
                        && SbCalendarHelper.GetYear(day, _culture) == SbCalendarHelper.GetYear(_displayMonth, _culture);
                    var isSelected = _selectedDate.HasValue && day.Date == _selectedDate.Value.Date;
                    // Uses the local machine clock, the same source SelectToday uses.
                    var isToday = day.Date == DateTime.Today;
                    var isDisabled = IsDayDisabled(day);

                    builder.OpenElement(61, "button");
                    builder.AddAttribute(62, "type", "button");
                    builder.AddAttribute(63, "class", GetDayClass(isCurrentMonth, isSelected, isToday, isDisabled));
                    // The disabled attribute blocks normal clicks; SelectDay still checks again
                    // because SelectToday also calls it.
                    builder.AddAttribute(64, "disabled", isDisabled);
                    // The foreach variable is fresh per iteration, so each button's lambda keeps
                    // its own date.
                    builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectDay(day)));
                    builder.AddContent(66, SbCalendarHelper.GetDayOfMonth(day, _culture));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else if (_viewMode == ViewMode.Months)
            {
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "sb-datepicker__months");
                for (int month = 1; month <= 12; month++)
                {
                    // A for loop shares one variable across iterations, so without this copy every
                    // lambda would see the value 13 after the loop ends.
                    var monthIndex = month;
                    var isSelected = SbCalendarHelper.GetMonth(_displayMonth, _culture) == monthIndex;

                    builder.OpenElement(69, "button");
                    builder.AddAttribute(70, "type", "button");
                    builder.AddAttribute(71, "class", GetMonthClass(isSelected));
                    builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectMonth(monthIndex)));
                    // Month numbers start at 1 while MonthNames is zero-based.
                    builder.AddContent(73, _culture.DateTimeFormat.MonthNames[month - 1]);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else if (_viewMode == ViewMode.Years)
            {
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "sb-datepicker__years");
                foreach (var year in GetYearRange())
                {
                    var isSelected = SbCalendarHelper.GetYear(_displayMonth, _culture) == year;

                    builder.OpenElement(76, "button");
                    builder.AddAttribute(77, "type", "button");
                    builder.AddAttribute(78, "class", GetYearClass(isSelected));
                    // As with days, each year button captures its own foreach value.
                    builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectYear(year)));
                    builder.AddContent(80, year);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Footer
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "sb-datepicker__footer");
            builder.OpenElement(83, "button");
            builder.AddAttribute(84, "type", "button");
            builder.AddAttribute(85, "class", "sb-datepicker__today-btn");
            builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectToday));
            builder.AddMarkupContent(87, "\n                    Today\n                ");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Culture must be set first because the month start depends on the active calendar;
    /// OnParametersSet runs right after and does the same work again.
    /// </summary>
    protected override void OnInitialized()
    {
        UpdateCulture();
        InitializeDisplayMonth();
    }

    /// <summary>
    /// Runs on every parent render. When a value is bound, _displayMonth jumps back to that value's
    /// month, so a parent re-render while the user is browsing other months returns the view to the
    /// selection.
    /// </summary>
    protected override void OnParametersSet()
    {
        UpdateCulture();
        _selectedDate = Value.HasValue ? SbCalendarHelper.ToDateTime(Value.Value) : null;
        if (_selectedDate.HasValue)
            _displayMonth = SbCalendarHelper.GetMonthStart(_selectedDate.Value, _culture);
        UpdateCalendarDays();
    }

    /// <summary>
    /// An explicit CalendarSystem wins; otherwise the system is derived from the current UI culture
    /// on each read, so a culture change is picked up on the next parameter set.
    /// </summary>
    private SbCalendarSystem EffectiveCalendarSystem =>
        CalendarSystem ?? SbCalendarHelper.GetCalendarSystemFromCulture(CultureInfo.CurrentUICulture);

    private void UpdateCulture()
    {
        var calendarSystem = EffectiveCalendarSystem;
        _culture = SbCalendarHelper.GetCulture(calendarSystem);
        _isRtl = SbCalendarHelper.IsRtl(calendarSystem);
        // Day names use the same first day of week as UpdateCalendarDays, which keeps headers and
        // columns aligned.
        _dayNames = SbCalendarHelper.GetDayNames(_culture, _culture.DateTimeFormat.FirstDayOfWeek);
    }

    private void InitializeDisplayMonth()
    {
        _displayMonth = Value.HasValue
            ? SbCalendarHelper.GetMonthStart(SbCalendarHelper.ToDateTime(Value.Value), _culture)
            : SbCalendarHelper.GetMonthStart(DateTime.Today, _culture);

        UpdateCalendarDays();
    }

    private void UpdateCalendarDays()
    {
        // ToList takes one snapshot, so the render loop does not re-run the helper for each pass.
        _calendarDays = SbCalendarHelper.GetMonthViewDays(_displayMonth, _culture, _culture.DateTimeFormat.FirstDayOfWeek).ToList();
    }

    private string GetDisplayText()
    {
        if (!Value.HasValue) return "";
        // Format may be null; the helper receives it unchanged together with the calendar culture.
        return SbCalendarHelper.FormatDate(SbCalendarHelper.ToDateTime(Value.Value), Format, _culture);
    }

    private string GetMonthYearText()
    {
        var monthName = SbCalendarHelper.GetMonthName(_displayMonth, _culture);
        var year = SbCalendarHelper.GetYear(_displayMonth, _culture);
        // For example, a month name "March" with year 5 gives "March 5", with the year written as
        // a plain integer in the culture's calendar.
        return $"{monthName} {year}";
    }

    private string GetDisplayDayName(string dayName)
    {
        // RTL headers show only the first character to fit the narrow columns; the full name stays
        // in the title attribute.
        if (_isRtl && !string.IsNullOrEmpty(dayName))
            return dayName[..1];
        return dayName;
    }

    private string GetDayClass(bool isCurrentMonth, bool isSelected, bool isToday, bool isDisabled)
    {
        // The base class is always present, and each true flag adds one modifier, so a selected
        // day that is also today carries both modifiers.
        var classes = new List<string> { "sb-datepicker__day" };
        if (!isCurrentMonth) classes.Add("sb-datepicker__day--other-month");
        if (isSelected) classes.Add("sb-datepicker__day--selected");
        if (isToday) classes.Add("sb-datepicker__day--today");
        if (isDisabled) classes.Add("sb-datepicker__day--disabled");
        return string.Join(" ", classes);
    }

    private string GetMonthClass(bool isSelected)
    {
        return isSelected
            ? "sb-datepicker__month sb-datepicker__month--selected"
            : "sb-datepicker__month";
    }

    private string GetYearClass(bool isSelected)
    {
        return isSelected
            ? "sb-datepicker__year sb-datepicker__year--selected"
            : "sb-datepicker__year";
    }

    /// <summary>
    /// Yields twelve consecutive years with the shown year in seventh place: for a shown year of
    /// 100, the range is 94 through 105.
    /// </summary>
    private IEnumerable<int> GetYearRange()
    {
        var currentYear = SbCalendarHelper.GetYear(_displayMonth, _culture);
        var startYear = currentYear - 6;
        for (int i = 0; i < 12; i++)
        {
            yield return startYear + i;
        }
    }

    private bool IsDayDisabled(DateTime day)
    {
        // Every check runs on the DateOnly form, so Min and Max are inclusive: a day equal to Min
        // or Max stays enabled.
        var dateOnly = SbCalendarHelper.ToDateOnly(day);

        if (Min.HasValue && dateOnly < Min.Value) return true;
        if (Max.HasValue && dateOnly > Max.Value) return true;
        // Weekend days are decided by the calendar system, not by the culture object.
        if (DisableWeekends && SbCalendarHelper.IsWeekend(day, EffectiveCalendarSystem)) return true;
        // The caller's delegate runs last and only when the built-in checks pass; it is called
        // once per grid cell on every render.
        if (IsDateDisabled != null && IsDateDisabled(dateOnly)) return true;

        return false;
    }

    private async Task Toggle()
    {
        // Disabled pickers ignore the trigger, whether open or closed.
        if (Disabled) return;

        _isOpen = !_isOpen;
        // Each open or close starts again in Days view.
        _viewMode = ViewMode.Days;

        if (_isOpen)
        {
            // One DotNetObjectReference serves every open and is disposed in Dispose.
            _dotNetRef ??= DotNetObjectReference.Create(this);
            // Registration happens before the month and grid are reset, so a click outside during
            // the awaits can already close the dropdown.
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.register",
                _anchorRef, _dotNetRef, nameof(OnClickAway));

            // Set display month to selected date if available
            if (_selectedDate.HasValue)
                _displayMonth = SbCalendarHelper.GetMonthStart(_selectedDate.Value, _culture);
            else
                _displayMonth = SbCalendarHelper.GetMonthStart(DateTime.Today, _culture);

            UpdateCalendarDays();

            // Check if dropdown should flip up
            _shouldFlip = await JSRuntime.InvokeAsync<bool>(
                "VelneNix.select.shouldFlipUp", _anchorRef, 400);

            StateHasChanged();
        }
        else
        {
            // Closing through the trigger removes the listener; closing through OnClickAway does
            // not.
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        }
    }

    private async Task SelectDay(DateTime day)
    {
        // Guards against stale renders and against SelectToday; a disabled day leaves the dropdown
        // open and the value unchanged.
        if (IsDayDisabled(day)) return;

        _selectedDate = day;
        var dateOnly = SbCalendarHelper.ToDateOnly(day);
        // The parent receives the new value before the dropdown closes, and its reply comes back
        // through OnParametersSet.
        await ValueChanged.InvokeAsync(dateOnly);
        _isOpen = false;
        await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
    }

    private async Task Clear()
    {
        // Leaves _isOpen alone, so clearing while open keeps the calendar visible.
        _selectedDate = null;
        await ValueChanged.InvokeAsync(null);
    }

    private async Task SelectToday()
    {
        var today = DateTime.Today;

        // If today is disabled, the Today button does nothing and the dropdown stays open.
        if (!IsDayDisabled(today))
            await SelectDay(today);
    }

    private void PreviousMonth()
    {
        // Steps by one month in the culture's calendar, so in Jalali the shown month moves by one
        // Jalali month, and year boundaries are handled by the calendar.
        _displayMonth = _culture.DateTimeFormat.Calendar.AddMonths(_displayMonth, -1);
        UpdateCalendarDays();
    }

    private void NextMonth()
    {
        _displayMonth = _culture.DateTimeFormat.Calendar.AddMonths(_displayMonth, 1);
        UpdateCalendarDays();
    }

    private void ToggleMonthView()
    {
        _viewMode = _viewMode switch
        {
            ViewMode.Days => ViewMode.Months,
            ViewMode.Months => ViewMode.Years,
            ViewMode.Years => ViewMode.Days,
            _ => ViewMode.Days
        };
    }

    /// <summary>
    /// Builds day 1 of the picked month in the shown year, returns to Days view and rebuilds the
    /// grid so the new month is visible at once.
    /// </summary>
    private void SelectMonth(int month)
    {
        var year = SbCalendarHelper.GetYear(_displayMonth, _culture);
        _displayMonth = _culture.DateTimeFormat.Calendar.ToDateTime(year, month, 1, 0, 0, 0, 0);
        _viewMode = ViewMode.Days;
        UpdateCalendarDays();
    }

    /// <summary>
    /// Keeps the shown month number, moves to the picked year and opens Months view, so picking a
    /// year is followed by picking a month.
    /// </summary>
    private void SelectYear(int year)
    {
        var month = SbCalendarHelper.GetMonth(_displayMonth, _culture);
        _displayMonth = _culture.DateTimeFormat.Calendar.ToDateTime(year, month, 1, 0, 0, 0, 0);
        _viewMode = ViewMode.Months;
    }

    [JSInvokable]
    public async Task OnClickAway()
    {
        // A click-away after a close through the trigger or a day pick does nothing here, because
        // _isOpen is already false.
        if (_isOpen)
        {
            _isOpen = false;
            // Script calls can arrive off the renderer's synchronization context, so the re-render
            // goes through InvokeAsync.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Dispose removes the click-away registration, which a click-away close leaves in place, and
    /// releases the script reference.
    /// </summary>
    public void Dispose()
    {
        // Dispose is synchronous, so the unregister call is started but not awaited, and any
        // failure in it goes unobserved.
        if (_dotNetRef != null) _ = JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        _dotNetRef?.Dispose();
    }
}
