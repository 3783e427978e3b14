/*
 * Renders a radiogroup container with an optional label and passes the group instance itself down
 * to descendants through a cascading value. Child radio inputs use GroupName for their shared
 * native name, ask IsSelected to decide whether they are checked, and call SelectValue when
 * picked. SelectValue is the only place that changes the shared Value. It then raises ValueChanged
 * and re-renders, so every child recomputes its checked state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdeRa.VelneNix.Components.Forms;

/// <summary>
/// A group of radio buttons where only one option can be selected at a time.
/// Use SbRadio children to define individual options.
/// </summary>
/// <typeparam name="TValue">The value type (e.g., string, enum).</typeparam>
/// <example>
/// Basic usage:
/// <code>
/// &lt;SbRadioGroup @bind-Value="selectedColor" Label="Color"&gt;
///     &lt;SbRadio Value="red"&gt;
///         &lt;div&gt;
///             &lt;SbText Weight="SbWeight.Bold" Size="SbTextSize.Sm"&gt;Red&lt;/SbText&gt;
///             &lt;SbText Size="SbTextSize.Sm" Color="SbColor.Muted" Block="true"&gt;Crisp and sweet&lt;/SbText&gt;
///         &lt;/div&gt;
///     &lt;/SbRadio&gt;
///     &lt;SbRadio Value="blue"&gt;
///         &lt;div&gt;
///             &lt;SbText Weight="SbWeight.Bold" Size="SbTextSize.Sm"&gt;Blue&lt;/SbText&gt;
///             &lt;SbText Size="SbTextSize.Sm" Color="SbColor.Muted" Block="true"&gt;Soft and tropical&lt;/SbText&gt;
///         &lt;/div&gt;
///     &lt;/SbRadio&gt;
/// &lt;/SbRadioGroup&gt;
/// </code>
/// </example>
public class SbRadioGroup<TValue> : ComponentBase
{
    /// <summary>
    /// Generated once per instance as 32 hex digits with no hyphens. Two groups without a Name
    /// therefore never share a native radio name and never uncheck each other's inputs.
    /// </summary>
    private readonly string _defaultGroupName = Guid.NewGuid().ToString("N");

    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public string? Name { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? AriaLabel { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public SbOrientation Orientation { get; set; } = SbOrientation.Vertical;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", Style);
        builder.AddAttribute(3, "role", "radiogroup");
        // AriaLabel takes precedence over Label. When both are null, the attribute is left out.
        builder.AddAttribute(4, "aria-label", AriaLabel ?? Label);
        // Blazor lets the last attribute with a given name win, so unmatched attributes can
        // override class, style, role or aria-label set above.
        builder.AddMultipleAttributes(5, AdditionalAttributes);
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "sb-radio-group__label");
            builder.AddContent(8, Label);
            builder.CloseElement();
        }
        // Cascades this instance rather than Value, so children can call back into the group.
        builder.OpenComponent<CascadingValue<SbRadioGroup<TValue>>>(9);
        builder.AddComponentParameter(10, "Value", this);
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddContent(12, ChildContent);
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    internal string GroupName => Name ?? _defaultGroupName;

    internal bool IsSelected(TValue value)
    {
        // Two nulls count as a match, so a "none" option with a null value shows as checked while
        // Value is null. For non-nullable value types both checks are false and EqualityComparer
        // decides.
        if (Value == null && value == null)
            return true;
        if (Value == null || value == null)
            return false;
        return EqualityComparer<TValue>.Default.Equals(Value, value);
    }

    internal async Task SelectValue(TValue value)
    {
        if (!Disabled)
        {
            // Assigned locally so the selection shows even when the parent does not bind Value.
            // The next parameter set from the parent replaces it.
            Value = value;
            await ValueChanged.InvokeAsync(value);
            StateHasChanged();
        }
    }

    private string CssClass
    {
        get
        {
            var classes = new List<string> { "sb-radio-group" };
            // For example, Vertical yields "sb-radio-group--vertical".
            classes.Add($"sb-radio-group--{Orientation.ToString().ToLowerInvariant()}");
            if (Disabled) classes.Add("sb-radio-group--disabled");
            if (!string.IsNullOrWhiteSpace(Class)) classes.Add(Class);
            return string.Join(" ", classes);
        }
    }
}
