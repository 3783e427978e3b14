/*
 * Renders a time field whose trigger opens a dropdown of hour, minute, optional second and
 * optional AM/PM columns, and reports the chosen time only through ValueChanged. OnParametersSet
 * copies the bound Value, or the current clock time when there is none, into the pending selection
 * fields that the column buttons edit. Nothing is emitted until Apply, or Now, which calls it,
 * turns that selection back into a TimeOnly. Opening registers a JavaScript click-away handler
 * against the outer element through a shared DotNetObjectReference; Apply and closing via Toggle
 * unregister it, while OnClickAway only closes the dropdown, and Dispose sends a final unregister.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// Time picker input with dropdown.
/// </summary>
public class SbTimePicker : ComponentBase, IDisposable
{
    /// <summary>
    /// Captured from the outer div, so the click-away registration and the flip measurement both
    /// act on the whole picker, label included.
    /// </summary>
    private ElementReference _anchorRef;
    /// <summary>
    /// Created lazily on the first open and reused afterwards, so JavaScript always holds the same
    /// reference for this instance.
    /// </summary>
    private DotNetObjectReference<SbTimePicker>? _dotNetRef;
    private bool _isOpen;
    /// <summary>
    /// Holds 0–23 in 24-hour mode but 1–12 in 12-hour mode, where _isPM carries the period
    /// separately.
    /// </summary>
    private int _selectedHour;
    private int _selectedMinute;
    private int _selectedSecond;
    private bool _isPM;
    /// <summary>
    /// Set from JavaScript each time the dropdown opens; read only by DropdownClass.
    /// </summary>
    private bool _shouldFlip;

    [Inject] private IStringLocalizer<VelneNixResource> L { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    /// <summary>
    /// Currently selected time.
    /// </summary>
    [Parameter] public TimeOnly? Value { get; set; }

    /// <summary>
    /// Event triggered when time changes.
    /// </summary>
    [Parameter] public EventCallback<TimeOnly?> ValueChanged { get; set; }

    /// <summary>
    /// Use 24-hour format (false = 12-hour AM/PM).
    /// </summary>
    [Parameter] public bool Use24Hour { get; set; } = true;

    /// <summary>
    /// Show seconds column.
    /// </summary>
    [Parameter] public bool ShowSeconds { get; set; }

    /// <summary>
    /// Minute step/interval.
    /// </summary>
    [Parameter] public int MinuteStep { get; set; } = 1;

    /// <summary>
    /// Second step/interval.
    /// </summary>
    [Parameter] public int SecondStep { get; set; } = 1;

    /// <summary>
    /// Time placeholder text.
    /// </summary>
    [Parameter] public string? Placeholder { get; set; }

    /// <summary>
    /// Disables the picker.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Shows clear button.
    /// </summary>
    [Parameter] public bool Clearable { get; set; } = true;

    /// <summary>
    /// Input ID.
    /// </summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>
    /// Label text.
    /// </summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>
    /// Required field indicator.
    /// </summary>
    [Parameter] public bool Required { get; set; }

    /// <summary>
    /// CSS class.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Clearing raises ValueChanged(null), but this stays true until the parent passes the null
    /// Value back in.
    /// </summary>
    private bool HasValue => Value.HasValue;

    private string DropdownClass
    {
        get
        {
            var classes = "sb-timepicker__dropdown";
            if (_shouldFlip) classes += " sb-timepicker__dropdown--flip-up";
            return classes;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null Class concatenates as an empty string, leaving "sb-timepicker " with a trailing
        // space.
        builder.AddAttribute(1, "class", "sb-timepicker " + Class);
        builder.AddElementReferenceCapture(2, value => _anchorRef = value);

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "sb-timepicker__label");
            builder.AddAttribute(5, "for", Id);
            builder.AddContent(6, Label);
            if (Required)
                builder.AddMarkupContent(7, "<span class=\"sb-timepicker__required\" aria-hidden=\"true\">*</span>");
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        // Disabled only adds a class here; the early return in Toggle is what actually keeps the
        // dropdown shut.
        builder.AddAttribute(9, "class", "sb-timepicker__trigger " + (Disabled ? "sb-timepicker__trigger--disabled" : ""));
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", HasValue ? "sb-timepicker__value" : "sb-timepicker__placeholder");
        // The null-coalescing operator binds tighter than the conditional, so the localized
        // placeholder is used only when there is no value and Placeholder is null.
        builder.AddContent(13, HasValue ? GetDisplayText() : Placeholder ?? L["SelectTime_Placeholder"].Value);
        builder.CloseElement();

        // Offered only when there is something to clear and the picker is enabled.
        if (Clearable && HasValue && !Disabled)
        {
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "sb-timepicker__clear");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            // Without this, the click would also reach the trigger's onclick and toggle the
            // dropdown open or shut while clearing.
            builder.AddEventStopPropagationAttribute(18, "onclick", true);
            builder.AddAttribute(19, "aria-label", L["ClearTime"].Value);
            builder.OpenComponent<SbIcon>(20);
            builder.AddComponentParameter(21, "Name", "x");
            builder.AddComponentParameter(22, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "sb-timepicker__icon");
        builder.OpenComponent<SbIcon>(25);
        builder.AddComponentParameter(26, "Name", "clock");
        builder.AddComponentParameter(27, "Size", SbSize.Sm);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        if (_isOpen)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", DropdownClass);

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "sb-timepicker__selectors");

            // Hours
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "sb-timepicker__column");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "sb-timepicker__column-header");
            builder.AddContent(36, L["Hour"].Value);
            builder.CloseElement();
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "sb-timepicker__scroll");
            // Each foreach iteration has its own hour variable, so every button's lambda selects
            // its own value rather than the last one.
            foreach (var hour in GetHours())
            {
                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "type", "button");
                // A Value minute or hour absent from the list, such as minute 7 with MinuteStep
                // 15, has no matching option, so no button in that column is highlighted.
                builder.AddAttribute(42, "class", "sb-timepicker__option " + (hour == _selectedHour ? "sb-timepicker__option--selected" : ""));
                builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectHour(hour)));
                builder.AddContent(44, hour.ToString("D2"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(46, "<div class=\"sb-timepicker__separator\">:</div>");

            // Minutes
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "sb-timepicker__column");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "sb-timepicker__column-header");
            builder.AddContent(51, L["Minute"].Value);
            builder.CloseElement();
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "sb-timepicker__scroll");
            foreach (var minute in GetMinutes())
            {
                builder.OpenElement(55, "button");
                builder.AddAttribute(56, "type", "button");
                builder.AddAttribute(57, "class", "sb-timepicker__option " + (minute == _selectedMinute ? "sb-timepicker__option--selected" : ""));
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectMinute(minute)));
                builder.AddContent(59, minute.ToString("D2"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Seconds
            if (ShowSeconds)
            {
                builder.AddMarkupContent(60, "<div class=\"sb-timepicker__separator\">:</div>");
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "sb-timepicker__column");
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "sb-timepicker__column-header");
                builder.AddContent(65, L["Second"].Value);
                builder.CloseElement();
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "sb-timepicker__scroll");
                foreach (var second in GetSeconds())
                {
                    builder.OpenElement(69, "button");
                    builder.AddAttribute(70, "type", "button");
                    builder.AddAttribute(71, "class", "sb-timepicker__option " + (second == _selectedSecond ? "sb-timepicker__option--selected" : ""));
                    builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectSecond(second)));
                    builder.AddContent(73, second.ToString("D2"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // AM/PM
            if (!Use24Hour)
            {
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "sb-timepicker__column sb-timepicker__column--period");
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "sb-timepicker__column-header");
                builder.AddContent(78, L["Period"].Value);
                builder.CloseElement();
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "sb-timepicker__scroll");

                builder.OpenElement(82, "button");
                builder.AddAttribute(83, "type", "button");
                // Both period buttons only flip _isPM; the hour number shown in the column keeps
                // its 1–12 value.
                builder.AddAttribute(84, "class", "sb-timepicker__option " + (!_isPM ? "sb-timepicker__option--selected" : ""));
                builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPeriod(false)));
                builder.AddContent(86, "AM");
                builder.CloseElement();

                builder.OpenElement(88, "button");
                builder.AddAttribute(89, "type", "button");
                builder.AddAttribute(90, "class", "sb-timepicker__option " + (_isPM ? "sb-timepicker__option--selected" : ""));
                builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPeriod(true)));
                builder.AddContent(92, "PM");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "sb-timepicker__footer");
            builder.OpenElement(96, "button");
            builder.AddAttribute(97, "type", "button");
            builder.AddAttribute(98, "class", "sb-timepicker__now-btn");
            // Now fills the selection from the clock and applies it immediately, closing the
            // dropdown in one click.
            builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectNow));
            builder.AddContent(100, L["Now"].Value);
            builder.CloseElement();
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "type", "button");
            builder.AddAttribute(104, "class", "sb-timepicker__apply-btn");
            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
            builder.AddContent(106, L["Apply"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs on every parameter update, so any re-render from the parent resets the pending
    /// selection to Value or to the clock. In 12-hour mode hour 0 maps to 12 with AM, 12 stays 12
    /// with PM, and 13 becomes 1 with PM.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Value.HasValue)
        {
            var time = Value.Value;
            _selectedHour = Use24Hour ? time.Hour : (time.Hour % 12 == 0 ? 12 : time.Hour % 12);
            _selectedMinute = time.Minute;
            _selectedSecond = time.Second;
            _isPM = time.Hour >= 12;
        }
        else
        {
            // With no Value, the dropdown opens pre-set to the local clock so Apply without any
            // clicks yields the current time.
            var now = DateTime.Now;
            _selectedHour = Use24Hour ? now.Hour : (now.Hour % 12 == 0 ? 12 : now.Hour % 12);
            _selectedMinute = now.Minute;
            _selectedSecond = now.Second;
            _isPM = now.Hour >= 12;
        }
    }

    private string GetDisplayText()
    {
        if (!Value.HasValue) return "";

        // Uses the current culture for TimeOnly formatting; 13:05 renders as "13:05" in 24-hour
        // mode and as "01:05 PM" (with the culture's designator) in 12-hour mode.
        var format = ShowSeconds
            ? (Use24Hour ? "HH:mm:ss" : "hh:mm:ss tt")
            : (Use24Hour ? "HH:mm" : "hh:mm tt");

        return Value.Value.ToString(format);
    }

    private IEnumerable<int> GetHours()
    {
        // Yields 0–23 for 24-hour mode and 1–12 for 12-hour mode, the upper bound being exclusive.
        var max = Use24Hour ? 24 : 13;
        var start = Use24Hour ? 0 : 1;
        for (int i = start; i < max; i++)
            yield return i;
    }

    private IEnumerable<int> GetMinutes()
    {
        // MinuteStep 15 yields 0, 15, 30, 45; a step of 7 yields 0, 7, … 56, so the last option
        // need not reach 59.
        for (int i = 0; i < 60; i += MinuteStep)
            yield return i;
    }

    private IEnumerable<int> GetSeconds()
    {
        for (int i = 0; i < 60; i += SecondStep)
            yield return i;
    }

    /// <summary>
    /// Runs as an EventCallback, so the component re-renders when it completes; on opening, the
    /// JavaScript calls are awaited before that.
    /// </summary>
    private async Task Toggle()
    {
        if (Disabled) return;

        _isOpen = !_isOpen;

        if (_isOpen)
        {
            // One reference serves every open; Dispose releases it.
            _dotNetRef ??= DotNetObjectReference.Create(this);
            // JavaScript calls back OnClickAway by the method name passed as a string, so renaming
            // that method breaks the callback.
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.register", _anchorRef, _dotNetRef, "OnClickAway");
            // The boolean answer decides whether DropdownClass adds the flip-up modifier.
            _shouldFlip = await JSRuntime.InvokeAsync<bool>("VelneNix.select.shouldFlipUp", _anchorRef, 300);
            // Forces a render with the flip class once the JavaScript answer has arrived, instead
            // of leaving the dropdown in its unflipped placement until the handler finishes.
            StateHasChanged();
        }
        else
        {
            await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        }
    }

    /// <summary>
    /// Column selections only change pending state; the bound Value is untouched until Apply.
    /// </summary>
    private void SelectHour(int hour)
    {
        _selectedHour = hour;
    }

    private void SelectMinute(int minute)
    {
        _selectedMinute = minute;
    }

    private void SelectSecond(int second)
    {
        _selectedSecond = second;
    }

    private void SelectPeriod(bool isPM)
    {
        _isPM = isPM;
    }

    private async Task SelectNow()
    {
        var now = DateTime.Now;
        _selectedHour = Use24Hour ? now.Hour : (now.Hour % 12 == 0 ? 12 : now.Hour % 12);
        _selectedMinute = now.Minute;
        _selectedSecond = now.Second;
        _isPM = now.Hour >= 12;
        await Apply();
    }

    /// <summary>
    /// Converts the 12-hour selection back to 0–23: 3 PM becomes 15, 12 PM stays 12, 12 AM becomes
    /// 0, and 24-hour mode passes the hour through. When ShowSeconds is off the seconds are zeroed,
    /// so 10:30 with a pending second of 42 emits 10:30:00.
    /// </summary>
    private async Task Apply()
    {
        var hour = _selectedHour;
        if (!Use24Hour)
        {
            if (_isPM && _selectedHour != 12)
                hour = _selectedHour + 12;
            else if (!_isPM && _selectedHour == 12)
                hour = 0;
        }

        var newTime = new TimeOnly(hour, _selectedMinute, ShowSeconds ? _selectedSecond : 0);
        // The new time reaches Value only if the parent binds ValueChanged back to it; this
        // component never assigns Value itself.
        await ValueChanged.InvokeAsync(newTime);
        _isOpen = false;
        // Removes the click-away handler that Toggle registered, since the dropdown is now closed.
        await JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
    }

    private async Task Clear()
    {
        await ValueChanged.InvokeAsync(null);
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
        // A click-away registration still in place goes with the component.
        if (_dotNetRef != null) _ = JSRuntime.InvokeVoidAsync("VelneNix.clickAway.unregister", _anchorRef);
        // Releasing the reference stops JavaScript from invoking OnClickAway on this instance
        // afterwards.
        _dotNetRef?.Dispose();
    }
}
