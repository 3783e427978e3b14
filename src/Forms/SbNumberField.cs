using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.VelneNix.Components.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// A numeric input field with full spin button support (up/down arrows) and keyboard navigation.
/// </summary>
/// <typeparam name="TNumber">The numeric type (int, long, decimal, float, double).</typeparam>
/// <example>
/// Basic usage with two-way binding:
/// <code>
/// &lt;SbNumberField @bind-Value="quantity" /&gt;
/// &lt;SbNumberField @bind-Value="quantity" Min="1" Max="100" /&gt;
/// &lt;SbNumberField @bind-Value="price" Step="0.5m" /&gt;
/// </code>
/// </example>
public class SbNumberField<TNumber> : ComponentBase where TNumber : struct, IComparable<TNumber>
{
    /// <summary>
    /// The current numeric value. Supports two-way binding with @bind-Value.
    /// </summary>
    [Parameter] public TNumber Value { get; set; }

    /// <summary>
    /// Event callback invoked when the value changes. Required for two-way binding.
    /// </summary>
    [Parameter] public EventCallback<TNumber> ValueChanged { get; set; }

    /// <summary>
    /// The minimum allowed value. Input and arrows are clamped to this value.
    /// </summary>
    [Parameter] public TNumber? Min { get; set; }

    /// <summary>
    /// The maximum allowed value. Input and arrows are clamped to this value.
    /// </summary>
    [Parameter] public TNumber? Max { get; set; }

    /// <summary>
    /// The step value for arrow buttons and keyboard arrows. Default is 1.
    /// </summary>
    [Parameter] public TNumber? Step { get; set; }

    /// <summary>
    /// Placeholder text shown when the input is empty.
    /// </summary>
    [Parameter] public string? Placeholder { get; set; }

    /// <summary>
    /// Whether to show the up/down spin buttons. Default is true.
    /// </summary>
    [Parameter] public bool ShowSpinButtons { get; set; } = true;

    /// <summary>
    /// Whether the input is disabled.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Whether the input is read-only.
    /// </summary>
    [Parameter] public bool ReadOnly { get; set; }

    /// <summary>
    /// Custom ID for the input element.
    /// </summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>
    /// Optional label text displayed above the input.
    /// </summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>
    /// Whether the field is required (shows asterisk on label).
    /// </summary>
    [Parameter] public bool Required { get; set; }

    /// <summary>
    /// Helper text displayed below the input.
    /// </summary>
    [Parameter] public string? HelperText { get; set; }

    /// <summary>
    /// Additional CSS classes to apply to the wrapper element.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Additional CSS styles to apply to the wrapper element.
    /// </summary>
    [Parameter] public string? Style { get; set; }

    /// <summary>
    /// Additional HTML attributes to apply to the input element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Aria-label for the increase button (default "Increase").
    /// </summary>
    [Parameter] public string IncreaseAriaLabel { get; set; } = "Increase";

    /// <summary>
    /// Aria-label for the decrease button (default "Decrease").
    /// </summary>
    [Parameter] public string DecreaseAriaLabel { get; set; } = "Decrease";

    /// <summary>
    /// Renders a wrapper holding an optional label, an input group with the number input and
    /// optional spin buttons, and optional helper text. Sequence numbers are fixed per element so
    /// the diff stays stable when the optional parts appear or vanish.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", Style);
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "sb-number-field__label");
            // The label's for attribute only links to the input when Id is set; with no Id both
            // attributes render as null.
            builder.AddAttribute(5, "for", Id);
            builder.AddContent(6, Label);
            if (Required)
            {
                builder.AddMarkupContent(7, "<span class=\"sb-number-field__required\" aria-hidden=\"true\">*</span>");
            }
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "sb-number-field__input-group");

        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "type", "number");
        builder.AddAttribute(12, "class", "sb-number-field__input");
        builder.AddAttribute(13, "id", Id);
        builder.AddAttribute(14, "value", CurrentValueAsString);
        // oninput pushes every parsable keystroke unclamped, so a value outside Min or Max can be
        // bound while the user is still typing; clamping waits for onchange.
        builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
        // onchange fires on commit (blur or Enter) and is where typed values get clamped and an
        // emptied box becomes default.
        builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        builder.AddAttribute(17, "disabled", Disabled);
        builder.AddAttribute(18, "readonly", ReadOnly);
        builder.AddAttribute(19, "min", MinAsString);
        builder.AddAttribute(20, "max", MaxAsString);
        builder.AddAttribute(21, "step", StepAsString);
        builder.AddAttribute(22, "placeholder", Placeholder);
        // Added after the built-in attributes, so a matching key in AdditionalAttributes replaces
        // the built-in value on the input.
        builder.AddMultipleAttributes(23, AdditionalAttributes);
        builder.CloseElement();

        if (ShowSpinButtons)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "sb-number-field__spinners");

            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "sb-number-field__spinner");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Increment));
            // Disabled at or beyond Max so the button cannot be pressed once a further step could
            // only clamp back to Max.
            builder.AddAttribute(30, "disabled", Disabled || IsAtMax);
            // Kept out of the tab order; keyboard users step with the arrow keys of the number
            // input.
            builder.AddAttribute(31, "tabindex", "-1");
            builder.AddAttribute(32, "aria-label", IncreaseAriaLabel);
            builder.OpenComponent<SbIcon>(33);
            builder.AddComponentParameter(34, "Name", "chevron-up");
            builder.AddComponentParameter(35, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();

            // Markup whitespace between the two buttons, keeping the same spacing as a
            // hand-written template.
            builder.AddMarkupContent(36, "\n                ");

            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "class", "sb-number-field__spinner");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Decrement));
            builder.AddAttribute(41, "disabled", Disabled || IsAtMin);
            builder.AddAttribute(42, "tabindex", "-1");
            builder.AddAttribute(43, "aria-label", DecreaseAriaLabel);
            builder.OpenComponent<SbIcon>(44);
            builder.AddComponentParameter(45, "Name", "chevron-down");
            builder.AddComponentParameter(46, "Size", SbSize.Sm);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();

        if (!string.IsNullOrEmpty(HelperText))
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "sb-number-field__helper");
            builder.AddContent(49, HelperText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-number-field" };
            if (Disabled) classes.Add("sb-number-field--disabled");
            if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
            return string.Join(" ", classes);
        }
    }

    /// <summary>
    /// Invariant formatting keeps a dot as the decimal separator, which a type="number" input
    /// expects; a comma-culture string such as "1,5" would not be shown by the browser.
    /// </summary>
    private string CurrentValueAsString => FormatInvariant(Value);

    private string? MinAsString => Min.HasValue ? FormatInvariant(Min.Value) : null;

    private string? MaxAsString => Max.HasValue ? FormatInvariant(Max.Value) : null;

    /// <summary>
    /// Falls back to "1" to match GetDefaultStep, so browser stepping and button stepping move by
    /// the same amount.
    /// </summary>
    private string StepAsString => Step.HasValue ? FormatInvariant(Step.Value) : "1";

    /// <summary>
    /// Uses &lt;= rather than == so a Value already below Min, e.g. from oninput, still disables
    /// the decrease button.
    /// </summary>
    private bool IsAtMin => Min.HasValue && Value.CompareTo(Min.Value) <= 0;

    private bool IsAtMax => Max.HasValue && Value.CompareTo(Max.Value) >= 0;

    private async Task HandleInput(ChangeEventArgs args)
    {
        if (TryParse(args.Value?.ToString(), out var newValue))
        {
            await ValueChanged.InvokeAsync(newValue);
        }
    }

    /// <summary>
    /// With Min 1 and Max 100, a commit of "150" binds 100 and "-5" binds 1; text that does not
    /// parse and is not blank binds nothing, so Value stays as it was.
    /// </summary>
    private async Task HandleChange(ChangeEventArgs args)
    {
        if (TryParse(args.Value?.ToString(), out var newValue))
        {
            newValue = ClampValue(newValue);
            await ValueChanged.InvokeAsync(newValue);
        }
        else if (string.IsNullOrWhiteSpace(args.Value?.ToString()))
        {
            // An emptied input binds default, i.e. zero, without clamping, so with Min 5 the bound
            // value can be 0.
            await ValueChanged.InvokeAsync(default);
        }
    }

    private async Task Increment()
    {
        // Checked again here because the buttons may still be rendered and clicked while ReadOnly,
        // which does not disable them.
        if (ReadOnly || Disabled) return;

        TNumber stepValue = Step ?? GetDefaultStep();
        TNumber newValue = Add(Value, stepValue);
        // Clamping after the step means a step of 5 from 98 with Max 100 gives 100, not 103.
        newValue = ClampValue(newValue);
        await ValueChanged.InvokeAsync(newValue);
    }

    private async Task Decrement()
    {
        if (ReadOnly || Disabled) return;

        TNumber stepValue = Step ?? GetDefaultStep();
        TNumber newValue = Subtract(Value, stepValue);
        newValue = ClampValue(newValue);
        await ValueChanged.InvokeAsync(newValue);
    }

    /// <summary>
    /// Min is checked first, so if Min is above Max every value below Min returns Min and a value
    /// above Max returns Max.
    /// </summary>
    private TNumber ClampValue(TNumber value)
    {
        if (Min.HasValue && value.CompareTo(Min.Value) < 0)
        {
            return Min.Value;
        }
        if (Max.HasValue && value.CompareTo(Max.Value) > 0)
        {
            return Max.Value;
        }
        return value;
    }

    private static string FormatInvariant(TNumber value)
    {
        if (value is IFormattable formattable)
        {
            return formattable.ToString(null, CultureInfo.InvariantCulture) ?? string.Empty;
        }
        return value.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Uses NumberStyles.Any with the invariant culture, so "1,000", "(5)" and leading currency
    /// symbols parse; out-of-range text such as "300" for byte returns false.
    /// </summary>
    private static bool TryParse(string? text, out TNumber value)
    {
        value = default;
        if (string.IsNullOrWhiteSpace(text)) return false;

        var type = typeof(TNumber);
        var culture = CultureInfo.InvariantCulture;
        // Any also allows a decimal point for integer types, but int.TryParse only accepts it when
        // the fraction is zero, e.g. "5.0" parses and "5.5" fails.
        var style = NumberStyles.Any;

        try
        {
            if (type == typeof(decimal) && decimal.TryParse(text, style, culture, out var dec))
            {
                value = (TNumber)(object)dec;
                return true;
            }
            if (type == typeof(double) && double.TryParse(text, style, culture, out var dbl))
            {
                value = (TNumber)(object)dbl;
                return true;
            }
            if (type == typeof(float) && float.TryParse(text, style, culture, out var flt))
            {
                value = (TNumber)(object)flt;
                return true;
            }
            if (type == typeof(int) && int.TryParse(text, style, culture, out var i))
            {
                value = (TNumber)(object)i;
                return true;
            }
            if (type == typeof(long) && long.TryParse(text, style, culture, out var lng))
            {
                value = (TNumber)(object)lng;
                return true;
            }
            if (type == typeof(short) && short.TryParse(text, style, culture, out var s))
            {
                value = (TNumber)(object)s;
                return true;
            }
            if (type == typeof(byte) && byte.TryParse(text, style, culture, out var b))
            {
                value = (TNumber)(object)b;
                return true;
            }
            // Fallback: use TypeConverter
            var converter = System.ComponentModel.TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(typeof(string)))
            {
                var converted = converter.ConvertFrom(null, culture, text);
                if (converted is TNumber n)
                {
                    value = n;
                    return true;
                }
            }
        }
        catch
        {
            // Parsing failed
        }
        return false;
    }

    /// <summary>
    /// Returns zero for any type not listed, which makes the arrows leave the value unchanged
    /// unless Step is set.
    /// </summary>
    private static TNumber GetDefaultStep()
    {
        var type = typeof(TNumber);
        // The 1 is converted to the field's type, since a boxed int unboxes only as int.
        if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
            return (TNumber)Convert.ChangeType(1, type, CultureInfo.InvariantCulture);
        if (type == typeof(float))
            return (TNumber)(object)1f;
        if (type == typeof(double))
            return (TNumber)(object)1d;
        if (type == typeof(decimal))
            return (TNumber)(object)1m;
        return default;
    }

    /// <summary>
    /// Resolved at run time through dynamic, since a TNumber constraint of IComparable gives no +
    /// operator; for short and byte the sum is int and is cast back, which throws if it no longer
    /// fits.
    /// </summary>
    private static TNumber Add(TNumber a, TNumber b)
    {
        dynamic da = a;
        dynamic db = b;
        return (TNumber)(da + db);
    }

    private static TNumber Subtract(TNumber a, TNumber b)
    {
        dynamic da = a;
        dynamic db = b;
        return (TNumber)(da - db);
    }
}
