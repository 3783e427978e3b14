/*
 * Renders a multi-line text input with an optional label, helper or error text, a character
 * counter and a resize handle, all built directly into the render tree. The parent owns the text.
 * Every input and change event sends the new text out through ValueChanged, and the textarea shows
 * whatever Value the parent passes back, so it works as a two-way bound control. One id, either
 * supplied or generated per instance, links the label, the textarea and the helper or error
 * element for assistive technology.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// Componente de área de texto multi-línea do VelneNix
/// </summary>
public class SbTextArea : ComponentBase
{
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public int Rows { get; set; } = 3;
    [Parameter] public int? MaxLength { get; set; }
    [Parameter] public bool ShowCharacterCount { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool Error { get; set; }
    [Parameter] public bool Resizable { get; set; } = true;
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public string? HelperText { get; set; }
    [Parameter] public string? ErrorMessage { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Id wins when given. Otherwise the per-instance generated id is used, which keeps the label's
    /// "for", the textarea id and the described-by suffixes consistent across renders.
    /// </summary>
    private string EffectiveId => Id ?? _generatedId;
    /// <summary>
    /// Created once per component instance. The "N" format gives 32 hex digits with no hyphens, so
    /// the result looks like sb-textarea- followed by 32 hex characters.
    /// </summary>
    private readonly string _generatedId = $"sb-textarea-{Guid.NewGuid():N}";

    /// <summary>
    /// Points at one of the two message elements at most, using the same conditions that render
    /// them below. With Error true but an empty ErrorMessage it returns null even when HelperText
    /// is set, because neither element is rendered in that case.
    /// </summary>
    private string? AriaDescribedBy
    {
        get
        {
            if (Error && !string.IsNullOrEmpty(ErrorMessage))
                return $"{EffectiveId}-error";
            if (!string.IsNullOrEmpty(HelperText) && !Error)
                return $"{EffectiveId}-helper";
            return null;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class",
            $"sb-textarea {(Error ? "sb-textarea--error" : "")} {(Disabled ? "sb-textarea--disabled" : "")} {(ReadOnly ? "sb-textarea--readonly" : "")} {Class}");
        builder.AddAttribute(2, "style", Style);

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "sb-textarea__label");
            builder.AddAttribute(5, "for", EffectiveId);
            builder.AddContent(6, Label);
            if (Required)
                builder.AddMarkupContent(7, "<span class=\"sb-textarea__required\" aria-hidden=\"true\">*</span>");
            builder.CloseElement();
        }

        builder.OpenElement(8, "textarea");
        builder.AddAttribute(9, "class", "sb-textarea__input");
        // The textarea shows only the Value parameter. The component keeps no copy of the text, so
        // typed text persists only if the parent writes it back into Value.
        builder.AddAttribute(10, "value", Value);
        builder.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        builder.AddAttribute(13, "placeholder", Placeholder);
        builder.AddAttribute(14, "disabled", Disabled);
        builder.AddAttribute(15, "readonly", ReadOnly);
        builder.AddAttribute(16, "rows", Rows);
        // Cast to object so that a null MaxLength passes as null, which leaves the attribute off
        // the element.
        builder.AddAttribute(17, "maxlength", (object?)MaxLength);
        // Null rather than "false" leaves aria-invalid off entirely when there is no error.
        builder.AddAttribute(18, "aria-invalid", Error ? "true" : null);
        builder.AddAttribute(19, "aria-describedby", AriaDescribedBy);
        builder.AddAttribute(20, "id", EffectiveId);
        // Added after the fixed attributes, so an unmatched attribute with the same name as one
        // above replaces it.
        builder.AddMultipleAttributes(21, AdditionalAttributes);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(HelperText) && !Error)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "sb-textarea__helper");
            builder.AddAttribute(24, "id", $"{EffectiveId}-helper");
            builder.AddContent(25, HelperText);
            builder.CloseElement();
        }

        if (Error && !string.IsNullOrEmpty(ErrorMessage))
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "sb-textarea__error");
            builder.AddAttribute(28, "id", $"{EffectiveId}-error");
            builder.AddAttribute(29, "role", "alert");
            builder.AddContent(30, ErrorMessage);
            builder.CloseElement();
        }

        // The counter needs both the flag and a MaxLength. It counts UTF-16 characters of Value;
        // for example "Olá" with MaxLength 200 shows "3 / 200", and a null Value counts as 0.
        if (ShowCharacterCount && MaxLength.HasValue)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "sb-textarea__counter");
            builder.AddContent(33, Value?.Length ?? 0);
            builder.AddContent(34, " / ");
            builder.AddContent(35, (object?)MaxLength);
            builder.CloseElement();
        }

        if (Resizable)
            builder.AddMarkupContent(36, "<div class=\"sb-textarea__resize-handle\"></div>");

        builder.CloseElement();
    }

    /// <summary>
    /// Fires on every keystroke, so the parent receives each intermediate text. The value is null
    /// when the event carries none.
    /// </summary>
    private async Task OnInput(ChangeEventArgs e)
    {
        var newValue = e.Value?.ToString();
        await ValueChanged.InvokeAsync(newValue);
    }

    /// <summary>
    /// Sends the text again when the browser commits the edit, so the parent can receive the same
    /// final value twice.
    /// </summary>
    private async Task OnChange(ChangeEventArgs e)
    {
        var newValue = e.Value?.ToString();
        await ValueChanged.InvokeAsync(newValue);
    }
}
