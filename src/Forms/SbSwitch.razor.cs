/*
 * Renders a checkbox styled as a toggle inside a label, with the track and thumb drawn as static
 * spans and an optional label and helper text beside it. CssClass turns Color, Size and the
 * current state into modifier classes. HandleChange writes the new checked state into Value and
 * reports it through ValueChanged. Unmatched attributes are passed on to the input, except any
 * helpertext key, which EffectiveHelperText reads as a fallback for HelperText.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// Toggle/switch input component.
/// </summary>
public class SbSwitch : ComponentBase
{
    [Parameter]
    public bool Value { get; set; }

    [Parameter]
    public EventCallback<bool> ValueChanged { get; set; }

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public SbColor Color { get; set; } = SbColor.Primary;

    [Parameter]
    public SbSize Size { get; set; } = SbSize.Md;

    [Parameter]
    public string? HelperText { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Id { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? Style { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// With the defaults and Value true this gives "sb-switch sb-switch--primary sb-switch--md
    /// sb-switch--checked"; enum names are lowercased, so new SbColor or SbSize members need
    /// matching CSS classes.
    /// </summary>
    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-switch" };

            classes.Add($"sb-switch--{Color.ToString().ToLowerInvariant()}");
            classes.Add($"sb-switch--{Size.ToString().ToLowerInvariant()}");

            if (Value)
            {
                classes.Add("sb-switch--checked");
            }
            if (Disabled)
            {
                classes.Add("sb-switch--disabled");
            }
            if (!string.IsNullOrWhiteSpace(Class))
            {
                classes.Add(Class!);
            }

            return string.Join(" ", classes);
        }
    }

    /// <summary>
    /// The HelperText parameter takes precedence; otherwise a string under a helpertext key of any
    /// casing in the unmatched attributes is used.
    /// </summary>
    private string? EffectiveHelperText
    {
        get
        {
            if (!string.IsNullOrEmpty(HelperText))
            {
                return HelperText;
            }

            return GetAdditionalAttribute("helpertext") ?? GetAdditionalAttribute("HelperText");
        }
    }

    /// <summary>
    /// Copies the extras so the parent's dictionary is left unchanged, and returns null when there
    /// are none.
    /// </summary>
    private IReadOnlyDictionary<string, object?>? InputAttributes
    {
        get
        {
            if (AdditionalAttributes == null || AdditionalAttributes.Count == 0)
            {
                return null;
            }

            var attributes = new Dictionary<string, object?>(AdditionalAttributes);
            // Any casing is removed, as GetAdditionalAttribute matches any casing.
            foreach (var key in attributes.Keys.Where(k => string.Equals(k, "helpertext", StringComparison.OrdinalIgnoreCase)).ToList())
                attributes.Remove(key);

            return attributes;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", Style);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "sb-switch__input-wrapper");
        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "type", "checkbox");
        builder.AddAttribute(7, "class", "sb-switch__input");
        builder.AddAttribute(8, "id", Id);
        builder.AddAttribute(9, "checked", Value);
        builder.AddAttribute(10, "disabled", Disabled);
        builder.AddAttribute(11, "role", "switch");
        builder.AddAttribute(12, "aria-checked", Value ? "true" : "false");
        builder.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        // Extra attributes are added after the fixed ones, so one with the same name, such as
        // class or type, replaces the fixed value on the input.
        builder.AddMultipleAttributes(14, InputAttributes);
        builder.CloseElement();
        builder.CloseElement();

        // The track and thumb are fixed markup that the CSS classes on the label style according
        // to state.
        builder.AddMarkupContent(15, "\n    ");
        builder.AddMarkupContent(16, "<span class=\"sb-switch__track\"><span class=\"sb-switch__thumb\"></span></span>");

        // The text span is skipped entirely when there is nothing to show in it.
        if (!string.IsNullOrEmpty(Label) || ChildContent != null || !string.IsNullOrEmpty(EffectiveHelperText))
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "sb-switch__text");

            if (!string.IsNullOrEmpty(Label) || ChildContent != null)
            {
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "sb-switch__label");

                // ChildContent wins over Label when both are set.
                if (ChildContent != null)
                {
                    builder.AddContent(21, ChildContent);
                }
                else
                {
                    builder.AddContent(22, Label);
                }

                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(EffectiveHelperText))
            {
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "sb-switch__helper");
                builder.AddContent(25, EffectiveHelperText);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Tries an exact key lookup first, then scans for a match in any casing; values that are not
    /// strings are ignored, so a non-string helpertext yields null.
    /// </summary>
    private string? GetAdditionalAttribute(string key)
    {
        if (AdditionalAttributes == null)
        {
            return null;
        }

        if (AdditionalAttributes.TryGetValue(key, out var direct) && direct is string directValue)
        {
            return directValue;
        }

        foreach (var kvp in AdditionalAttributes)
        {
            if (string.Equals(kvp.Key, key, StringComparison.OrdinalIgnoreCase) && kvp.Value is string value)
            {
                return value;
            }
        }

        return null;
    }

    /// <summary>
    /// The Disabled check also covers change events that arrive while the switch is disabled. Value
    /// is set locally before notifying, so the switch shows the new state even when the parent does
    /// not bind it back; a missing event value counts as false.
    /// </summary>
    private async Task HandleChange(ChangeEventArgs e)
    {
        if (Disabled)
        {
            return;
        }

        Value = (bool)(e.Value ?? false);
        await ValueChanged.InvokeAsync(Value);
    }
}
