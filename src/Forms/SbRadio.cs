using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// A single radio button option for use inside an <see cref="SbRadioGroup{TValue}"/>.
/// </summary>
/// <typeparam name="TValue">The value type (e.g., string, enum).</typeparam>
/// <example>
/// In a page using string radios:
/// <code>
/// &lt;SbRadioGroup @bind-Value="color" Label="Color"&gt;
///     &lt;SbRadio Value="red"&gt;Red&lt;/SbRadio&gt;
///     &lt;SbRadio Value="blue"&gt;Blue&lt;/SbRadio&gt;
/// &lt;/SbRadioGroup&gt;
/// </code>
/// </example>
/// <example>
/// With enum type:
/// <code>
/// &lt;SbRadioGroup @bind-Value="selectedFruit" Name="fruit" Label="Favorite Fruit"&gt;
///     &lt;SbRadio Value="Apple" HelperText="Crisp and sweet"&gt;
///         &lt;div&gt;
///             &lt;SbText Weight="SbWeight.Bold" Size="SbTextSize.Sm"&gt;Apple&lt;/SbText&gt;
///             &lt;SbText Size="SbTextSize.Sm" Color="SbColor.Muted" Block="true"&gt;Crisp and sweet&lt;/SbText&gt;
///         &lt;/div&gt;
///     &lt;/SbRadio&gt;
///     &lt;SbRadio Value="Banana" HelperText="Soft and tropical"&gt;
///         &lt;div&gt;
///             &lt;SbText Weight="SbWeight.Bold" Size="SbTextSize.Sm"&gt;Banana&lt;/SbText&gt;
///             &lt;SbText Size="SbTextSize.Sm" Color="SbColor.Muted" Block="true"&gt;Soft and tropical&lt;/SbText&gt;
///         &lt;/div&gt;
///     &lt;/SbRadio&gt;
///     &lt;SbRadio Value="Mango" Disabled="true" HelperText="Seasonal"&gt;
///         &lt;div&gt;
///             &lt;SbText Weight="SbWeight.Bold" Size="SbTextSize.Sm"&gt;Mango&lt;/SbText&gt;
///             &lt;SbText Size="SbTextSize.Sm" Color="SbColor.Muted" Block="true"&gt;Seasonal (Disabled)&lt;/SbText&gt;
///         &lt;/div&gt;
///     &lt;/SbRadio&gt;
/// &lt;/SbRadioGroup&gt;
/// </code>
/// </example>
public class SbRadio<TValue> : ComponentBase
{
    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public string? Label { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? HelperText { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    /// <summary>
    /// Supplied by an enclosing SbRadioGroup; with no group the radio has no name, is never checked
    /// and its change does nothing.
    /// </summary>
    [CascadingParameter] private SbRadioGroup<TValue>? RadioGroup { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", Style);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "sb-radio__input-wrapper");
        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "type", "radio");
        builder.AddAttribute(7, "class", "sb-radio__input");
        builder.AddAttribute(8, "id", Id);
        builder.AddAttribute(9, "name", RadioGroup?.GroupName);
        // Boxed so the attribute takes the object overload; an enum or string renders as its text.
        builder.AddAttribute(10, "value", (object?)Value);
        builder.AddAttribute(11, "checked", IsChecked);
        builder.AddAttribute(12, "disabled", IsDisabled);
        builder.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        // Helper text passed as an unmatched attribute is stripped here so it shows as text under
        // the label rather than as an attribute on the input.
        builder.AddMultipleAttributes(14, InputAttributes);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(15, "\n    ");
        builder.AddMarkupContent(16, "<span class=\"sb-radio__circle\"><span class=\"sb-radio__dot\"></span></span>\n    ");

        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "sb-radio__text");
        if (!string.IsNullOrEmpty(Label) || ChildContent != null)
        {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "sb-radio__label");
            // ChildContent takes precedence over Label when both are set.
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
            builder.AddAttribute(24, "class", "sb-radio__helper");
            builder.AddContent(25, EffectiveHelperText);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Accepts helper text as an unmatched attribute as well as through the parameter; the explicit
    /// parameter wins when non-empty.
    /// </summary>
    private string? EffectiveHelperText => !string.IsNullOrEmpty(HelperText) ? HelperText : GetAdditionalAttribute("helpertext") ?? GetAdditionalAttribute("HelperText");

    private IReadOnlyDictionary<string, object>? InputAttributes
    {
        get
        {
            if (AdditionalAttributes == null || AdditionalAttributes.Count == 0)
                return null;

            // Create a copy and remove helpertext attributes
            var attrs = new Dictionary<string, object>(AdditionalAttributes);
            // Any casing is removed, as GetAdditionalAttribute matches any casing.
            foreach (var key in attrs.Keys.Where(k => string.Equals(k, "helpertext", System.StringComparison.OrdinalIgnoreCase)).ToList())
                attrs.Remove(key);
            return attrs;
        }
    }

    private string? GetAdditionalAttribute(string key)
    {
        if (AdditionalAttributes == null)
            return null;
        // An exact key match is tried first; the loop then matches the key in any casing.
        if (AdditionalAttributes.TryGetValue(key, out var value) && value is string str)
            return str;
        foreach (var kvp in AdditionalAttributes)
        {
            if (string.Equals(kvp.Key, key, System.StringComparison.OrdinalIgnoreCase) && kvp.Value is string strVal)
                return strVal;
        }
        return null;
    }

    private bool IsChecked => RadioGroup?.IsSelected(Value) ?? false;

    private bool IsDisabled => Disabled || (RadioGroup?.Disabled ?? false);

    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-radio" };
            if (IsChecked) classes.Add("sb-radio--checked");
            if (IsDisabled) classes.Add("sb-radio--disabled");
            if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
            return string.Join(" ", classes);
        }
    }

    private async Task HandleChange(ChangeEventArgs e)
    {
        // A null Value selects too, so a "none" option of a nullable type can be picked.
        if (RadioGroup != null)
        {
            await RadioGroup.SelectValue(Value);
        }
    }
}
