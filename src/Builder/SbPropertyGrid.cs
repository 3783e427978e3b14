/*
 * Renders one labelled row for each entry in Properties, choosing an input, checkbox, select,
 * color picker or plain text by EditorType. Each editor's event sends the raw browser value to
 * OnValueChange. That method writes the value into the definition object and then raises
 * OnPropertyChanged with the old and new values. The definitions are updated in place, so the
 * parent sees the list already changed when its handler runs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValdeRa.VelneNix.Components.Builder;

/// <summary>
/// Property grid for inspector panels.
/// </summary>
public class SbPropertyGrid : ComponentBase
{
    /// <summary>
    /// The entries are mutable: OnValueChange sets Value on the same objects the parent passed in.
    /// </summary>
    [Parameter] public List<SbPropertyDefinition> Properties { get; set; } = new();
    [Parameter] public EventCallback<SbPropertyChangeEventArgs> OnPropertyChanged { get; set; }
    [Parameter] public string? Class { get; set; }
    
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"sb-property-grid {Class}");
        foreach (var property in Properties)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "sb-property-grid__row");
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "sb-property-grid__label");
            // for matches the editor's id, since both come from Name, so clicking the label
            // focuses the editor. If two properties share a Name, both labels link to the first
            // element with that id.
            builder.AddAttribute(6, "for", property.Name);
            builder.AddContent(7, property.Label);
            // A required property only gets an asterisk in its label, and nothing here checks its
            // value.
            if (property.Required)
            {
                builder.AddMarkupContent(8, "<span class=\"sb-property-grid__required\">*</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n            ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "sb-property-grid__value");
            // The editor is a nested RenderFragment, so its sequence numbers start again at 0
            // without clashing with this loop's.
            builder.AddContent(12, GetPropertyEditor(property));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
    
    /// <summary>
    /// A property marked IsReadOnly gets its editor disabled.
    /// </summary>
    private RenderFragment GetPropertyEditor(SbPropertyDefinition property)
    {
        // The lambda captures property, so every event handler it wires updates that same
        // definition.
        return builder =>
        {
            switch (property.EditorType)
            {
                case SbPropertyEditorType.Text:
                    builder.OpenElement(0, "input");
                    builder.AddAttribute(1, "type", "text");
                    builder.AddAttribute(2, "class", "sb-property-grid__input");
                    builder.AddAttribute(3, "id", property.Name);
                    builder.AddAttribute(3, "disabled", property.IsReadOnly);
                    builder.AddAttribute(4, "value", property.Value?.ToString() ?? "");
                    // oninput raises a change on every keystroke, not only when the field loses
                    // focus.
                    builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, 
                        e => OnValueChange(property, e.Value)));
                    builder.CloseElement();
                    break;
                    
                case SbPropertyEditorType.Number:
                    builder.OpenElement(0, "input");
                    builder.AddAttribute(1, "type", "number");
                    builder.AddAttribute(2, "class", "sb-property-grid__input");
                    builder.AddAttribute(3, "id", property.Name);
                    builder.AddAttribute(3, "disabled", property.IsReadOnly);
                    builder.AddAttribute(4, "value", property.Value?.ToString() ?? "");
                    // The value passed on is e.Value as the browser event supplies it, and this
                    // code does not convert it to a number.
                    builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, 
                        e => OnValueChange(property, e.Value)));
                    builder.CloseElement();
                    break;
                    
                case SbPropertyEditorType.Checkbox:
                    builder.OpenElement(0, "input");
                    builder.AddAttribute(1, "type", "checkbox");
                    builder.AddAttribute(2, "class", "sb-property-grid__checkbox");
                    builder.AddAttribute(3, "id", property.Name);
                    builder.AddAttribute(3, "disabled", property.IsReadOnly);
                    // Only a boxed bool counts, so any other Value, such as the string "true" or
                    // null, shows as unchecked.
                    builder.AddAttribute(4, "checked", (property.Value as bool?) ?? false);
                    // Checkbox and select use onchange, which fires once for each toggle or
                    // choice.
                    builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, 
                        e => OnValueChange(property, e.Value)));
                    builder.CloseElement();
                    break;
                    
                case SbPropertyEditorType.Select:
                    builder.OpenElement(0, "select");
                    builder.AddAttribute(1, "class", "sb-property-grid__select");
                    builder.AddAttribute(2, "id", property.Name);
                    builder.AddAttribute(2, "disabled", property.IsReadOnly);
                    builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, 
                        e => OnValueChange(property, e.Value)));
                    // Null Options renders an empty select.
                    foreach (var option in property.Options ?? Array.Empty<SbPropertyOption>())
                    {
                        builder.OpenElement(4, "option");
                        builder.AddAttribute(5, "value", option.Value);
                        // Matching compares the string forms of both values, so an option value 3
                        // selects a property Value 3 or "3".
                        builder.AddAttribute(6, "selected", option.Value?.ToString()?.Equals(property.Value?.ToString()) ?? false);
                        builder.AddContent(7, option.Label);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    break;
                    
                case SbPropertyEditorType.Color:
                    builder.OpenElement(0, "input");
                    builder.AddAttribute(1, "type", "color");
                    builder.AddAttribute(2, "class", "sb-property-grid__color");
                    builder.AddAttribute(3, "id", property.Name);
                    builder.AddAttribute(3, "disabled", property.IsReadOnly);
                    // A null Value falls back to "#000000" so the picker has a color to show.
                    builder.AddAttribute(4, "value", property.Value?.ToString() ?? "#000000");
                    builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, 
                        e => OnValueChange(property, e.Value)));
                    builder.CloseElement();
                    break;
                    
                default:
                    builder.OpenElement(0, "span");
                    // Unknown editor types show the value as read-only text, or "-" when it is
                    // null.
                    builder.AddContent(1, property.Value?.ToString() ?? "-");
                    builder.CloseElement();
                    break;
            }
        };
    }
    
    private async Task OnValueChange(SbPropertyDefinition property, object? value)
    {
        // OldValue is read before the assignment, and the event carries both values even when they
        // are equal.
        var oldValue = property.Value;
        // The value is written before the callback, so a handler that reads property.Value already
        // sees the new value.
        property.Value = value;
        await OnPropertyChanged.InvokeAsync(new SbPropertyChangeEventArgs
        {
            Property = property,
            OldValue = oldValue,
            NewValue = value
        });
    }
}
