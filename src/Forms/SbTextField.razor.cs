/*
 * A text input that plugs into an EditForm through InputBase, so its value passes through
 * CurrentValueAsString, is parsed by TryParseValueFromString and is checked against the
 * EditContext. Around the input it renders an optional label, start and end adornments, a clear
 * button, a password visibility toggle and helper text. Each input, change or clear writes text
 * into CurrentValueAsString. InputBase then parses it and either updates the bound value or
 * records the parse message. HasError reads the field's validation messages on each render and
 * drives the error class, aria-invalid and whether helper text is shown. The only local state is
 * the element reference, the generated id and the password-reveal flag.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Localization;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// Componente de campo de texto do VelneNix
/// </summary>
public class SbTextField<TValue> : InputBase<TValue>
{
    /// <summary>
    /// Supplies the default aria labels for the clear and password buttons when the caller gives
    /// none, using the keys "Clear", "ShowPassword" and "HidePassword".
    /// </summary>
    [Inject] private IStringLocalizer<VelneNixResource> L { get; set; } = null!;
    /// <summary>
    /// Filled by the element reference capture on the input each time it renders.
    /// </summary>
    private ElementReference _inputRef;

    /// <summary>
    /// Flipped by the password button. It changes the rendered type only when Type is "password".
    /// </summary>
    private bool _showPassword;
    // ID único para o campo com prefixo, evita conflitos quando múltiplos SbTextField estão na página
    private string _generatedId = $"sb-text-field-{Guid.NewGuid():N}";
    [Parameter] public string? Label { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool Clearable { get; set; }
    [Parameter] public EventCallback OnClear { get; set; }
    [Parameter] public RenderFragment? StartAdornment { get; set; }
    [Parameter] public RenderFragment? EndAdornment { get; set; }
    [Parameter] public string? InputMode { get; set; }
    [Parameter] public string? AutoComplete { get; set; }
    [Parameter] public string Type { get; set; } = "text";
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? HelperText { get; set; }
    [Parameter] public string? AriaDescribedBy { get; set; }
    [Parameter] public string? ClearAriaLabel { get; set; }
    [Parameter] public string? ShowPasswordAriaLabel { get; set; }
    [Parameter] public string? HidePasswordAriaLabel { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    /// <summary>
    /// Passed to string.Format with the raw text as {0}. For example, "abc" for an int field gives
    /// "The value 'abc' is not valid.".
    /// </summary>
    [Parameter] public string InvalidValueMessage { get; set; } = "The value '{0}' is not valid.";

    private string EffectiveId => Id ?? _generatedId;

    /// <summary>
    /// Joins the caller's ids and the helper id with spaces, because aria-describedby takes a
    /// space-separated list. For example, AriaDescribedBy "hint" plus visible helper text gives
    /// "hint sb-text-field-…-helper". Returns null when neither applies, which leaves the attribute
    /// off. The helper id uses the same condition that renders the helper element.
    /// </summary>
    private string? EffectiveAriaDescribedBy
    {
        get
        {
            var ids = new List<string>();
            if (!string.IsNullOrEmpty(AriaDescribedBy))
                ids.Add(AriaDescribedBy);
            if (!string.IsNullOrEmpty(HelperText) && !HasError)
                ids.Add($"{EffectiveId}-helper");
            return ids.Count > 0 ? string.Join(" ", ids) : null;
        }
    }

    /// <summary>
    /// An explicit AutoComplete always wins. A password field without one gets "new-password", and
    /// any other type gets null, which leaves the attribute off.
    /// </summary>
    private string? EffectiveAutoComplete
    {
        get
        {
            if (!string.IsNullOrEmpty(AutoComplete))
                return AutoComplete;
            return Type switch
            {
                "password" => "new-password",
                _ => null
            };
        }
    }

    /// <summary>
    /// Revealing a password only changes the rendered type to "text". Type itself stays "password",
    /// so the toggle button and the has-end class remain.
    /// </summary>
    private string InputType => Type == "password" && _showPassword ? "text" : Type;

    /// <summary>
    /// True when the EditContext holds at least one message for this field, including parse
    /// failures that InputBase recorded. False when there is no EditContext. It is recomputed on
    /// every access, so one render evaluates it several times.
    /// </summary>
    private bool HasError => EditContext?.GetValidationMessages(FieldIdentifier).Any() == true;

    private string WrapperCssClass
    {
        get
        {
            var classes = new List<string> { "sb-text-field" };
            if (Disabled) classes.Add("sb-text-field--disabled");
            if (ReadOnly) classes.Add("sb-text-field--readonly");
            if (HasError) classes.Add("sb-text-field--error");
            if (StartAdornment is not null) classes.Add("sb-text-field--has-start");
            // Clearable alone adds the end-padding class, even while the clear button is hidden
            // because the field is empty.
            if (EndAdornment is not null || Clearable || Type == "password") classes.Add("sb-text-field--has-end");
            return string.Join(" ", classes);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Trim removes the trailing space that appears when Class is null.
        builder.AddAttribute(1, "class", $"sb-text-field-wrapper {Class}".Trim());
        builder.AddAttribute(2, "style", Style);

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "sb-text-field__label");
            builder.AddAttribute(5, "for", EffectiveId);
            builder.AddContent(6, Label);
            if (Required)
                builder.AddMarkupContent(7, "<span class=\"sb-text-field__required\" aria-hidden=\"true\">*</span>");
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", WrapperCssClass);

        if (StartAdornment is not null)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "sb-text-field__adornment sb-text-field__adornment--start");
            builder.AddContent(12, StartAdornment);
            builder.CloseElement();
        }

        builder.OpenElement(13, "input");
        builder.AddAttribute(14, "type", InputType);
        builder.AddAttribute(15, "id", EffectiveId);
        // NameAttributeValue is supplied by InputBase from the bound field expression.
        builder.AddAttribute(16, "name", NameAttributeValue);
        builder.AddAttribute(17, "class", "sb-text-field__input");
        builder.AddAttribute(18, "value", CurrentValueAsString);
        builder.AddAttribute(19, "placeholder", Placeholder);
        builder.AddAttribute(20, "disabled", Disabled);
        builder.AddAttribute(21, "readonly", ReadOnly);
        builder.AddAttribute(22, "aria-invalid", HasError ? "true" : null);
        builder.AddAttribute(23, "aria-required", Required ? "true" : null);
        builder.AddAttribute(24, "aria-describedby", EffectiveAriaDescribedBy);
        builder.AddAttribute(25, "inputmode", InputMode);
        builder.AddAttribute(26, "autocomplete", EffectiveAutoComplete);
        // Each keystroke goes through InputBase parsing, so validation messages update while
        // typing, not just on blur.
        builder.AddAttribute(27, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
        builder.AddAttribute(28, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        // Unmatched attributes captured by InputBase come after the fixed ones, so any with the
        // same name replace them.
        builder.AddMultipleAttributes(29, AdditionalAttributes);
        builder.AddElementReferenceCapture(30, value => _inputRef = value);
        builder.CloseElement();

        // The clear button appears only when there is text, so an empty field shows none.
        if (Clearable && !string.IsNullOrEmpty(CurrentValueAsString))
        {
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "type", "button");
            builder.AddAttribute(33, "class", "sb-text-field__clear");
            builder.AddAttribute(34, "aria-label", ClearAriaLabel ?? L["Clear"].Value);
            // A tabindex of -1 keeps the button out of the keyboard tab order while leaving it
            // clickable.
            builder.AddAttribute(35, "tabindex", "-1");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClear));
            builder.OpenComponent<SbIcon>(37);
            builder.AddComponentParameter(38, "Name", "x");
            builder.AddComponentParameter(39, "Size", SbSize.Md);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (Type == "password")
        {
            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "type", "button");
            builder.AddAttribute(42, "class", "sb-text-field__toggle-password");
            // The label describes what the click will do: "hide" while the password is shown,
            // "show" while it is hidden.
            builder.AddAttribute(43, "aria-label", _showPassword
                ? HidePasswordAriaLabel ?? L["HidePassword"].Value
                : ShowPasswordAriaLabel ?? L["ShowPassword"].Value);
            builder.AddAttribute(44, "tabindex", "-1");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePassword));
            builder.OpenComponent<SbIcon>(46);
            builder.AddComponentParameter(47, "Name", _showPassword ? "eye-off" : "eye");
            builder.AddComponentParameter(48, "Size", SbSize.Md);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (EndAdornment is not null)
        {
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "sb-text-field__adornment sb-text-field__adornment--end");
            builder.AddContent(51, EndAdornment);
            builder.CloseElement();
        }

        builder.CloseElement();

        if (!string.IsNullOrEmpty(HelperText) && !HasError)
        {
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "sb-text-field__helper");
            builder.AddAttribute(54, "id", $"{EffectiveId}-helper");
            builder.AddContent(55, HelperText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A string TValue skips conversion entirely: null becomes an empty string, and parsing never
    /// fails. Other types use the type's TypeDescriptor converter. For an int field, "42" parses to
    /// 42, while "abc" makes the converter throw; the catch swallows that and control falls through
    /// to the failure return.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, out TValue result,
        out string? validationErrorMessage)
    {
        if (typeof(TValue) == typeof(string))
        {
            result = (TValue)(object)(value ?? string.Empty);
            validationErrorMessage = null;
            return true;
        }
        else
        {
            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(TValue));
                // A null value, or a type whose converter cannot read strings, skips straight to
                // the failure return.
                if (converter.CanConvertFrom(typeof(string)) && value is not null)
                {
                    result = (TValue)converter.ConvertFromString(value)!;
                    validationErrorMessage = null;
                    return true;
                }
            }
            catch
            {
                // Ignora erros de conversão e retorna mensagem de erro
            }

            // Null text formats as empty, so the message becomes "The value '' is not valid.".
            result = default!;
            validationErrorMessage = string.Format(InvalidValueMessage, value);
            return false;
        }
    }

    private void HandleInput(ChangeEventArgs e)
    {
        // Assigning CurrentValueAsString hands the text to InputBase. InputBase calls
        // TryParseValueFromString, then either updates the value and notifies the EditContext or
        // stores the validation message.
        CurrentValueAsString = e.Value?.ToString();
    }

    private void HandleChange(ChangeEventArgs e)
    {
        CurrentValueAsString = e.Value?.ToString();
    }

    /// <summary>
    /// The empty string goes through the same parsing as typed text. A string field becomes "",
    /// while an int field fails to convert and shows the invalid-value message. OnClear runs only
    /// after that assignment.
    /// </summary>
    private async Task HandleClear()
    {
        CurrentValueAsString = string.Empty;
        await OnClear.InvokeAsync();
    }

    private void TogglePassword()
    {
        // Only flips the flag. The click callback re-renders the component, which switches the
        // input type and swaps the icon between "eye" and "eye-off".
        _showPassword = !_showPassword;
    }
}
