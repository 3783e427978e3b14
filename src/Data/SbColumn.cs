using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Reflection;

namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Defines individual column configuration and templates for SbDataGrid.
/// </summary>
/// <typeparam name="TItem">Data type for the grid.</typeparam>
public class SbColumn<TItem> : ComponentBase
{
    /// <summary>
    /// Gets or sets the column header text.
    /// </summary>
    [Parameter]
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the property name of TItem to display.
    /// </summary>
    [Parameter]
    public string? Field { get; set; }

    /// <summary>
    /// Gets or sets whether this column is visible. Can be toggled via column picker.
    /// </summary>
    [Parameter]
    public bool Visible { get; set; } = true;

    /// <summary>
    /// Gets or sets the column width (e.g., "100px" or "25%").
    /// </summary>
    [Parameter]
    public string? Width { get; set; }

    /// <summary>
    /// Gets or sets the minimum column width.
    /// </summary>
    [Parameter]
    public string? MinWidth { get; set; }

    /// <summary>
    /// Gets or sets the maximum column width.
    /// </summary>
    [Parameter]
    public string? MaxWidth { get; set; }

    /// <summary>
    /// Gets or sets the text alignment within the column.
    /// </summary>
    [Parameter]
    public SbColumnAlign Align { get; set; }

    /// <summary>
    /// Gets or sets whether this column can be sorted.
    /// </summary>
    [Parameter]
    public bool Sortable { get; set; } = false;

    /// <summary>
    /// Gets or sets whether this column can be filtered.
    /// </summary>
    [Parameter]
    public bool Filterable { get; set; } = false;

    /// <summary>
    /// Gets or sets the template for rendering the filter control.
    /// Receives an SbColumnFilterMenu with Clear and Apply callbacks.
    /// </summary>
    [Parameter]
    public RenderFragment<SbColumnFilterMenu>? FilterTemplate { get; set; }

    /// <summary>
    /// Gets or sets whether this column can be resized.
    /// </summary>
    [Parameter]
    public bool Resizable { get; set; }

    /// <summary>
    /// Gets or sets the column freeze behavior.
    /// </summary>
    [Parameter]
    public SbColumnFreeze Freeze { get; set; }

    /// <summary>
    /// Gets or sets additional CSS class names applied to cells in this column.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets inline CSS styles applied to cells in this column.
    /// </summary>
    [Parameter]
    public string? Style { get; set; }

    /// <summary>
    /// Gets or sets a custom header template.
    /// </summary>
    [Parameter]
    public RenderFragment? HeaderTemplate { get; set; }

    /// <summary>
    /// Gets or sets a custom cell template.
    /// </summary>
    [Parameter]
    public RenderFragment<SbCellContext<TItem>>? CellTemplate { get; set; }

    /// <summary>
    /// Gets or sets a custom footer template.
    /// </summary>
    [Parameter]
    public RenderFragment? FooterTemplate { get; set; }

    /// <summary>
    /// Gets or sets a custom cell template for edit mode.
    /// </summary>
    [Parameter]
    public RenderFragment<SbCellContext<TItem>>? EditTemplate { get; set; }

    /// <summary>
    /// Gets or sets whether this column is editable in edit mode.
    /// </summary>
    [Parameter]
    public bool Editable { get; set; } = false;

    /// <summary>
    /// Gets or sets a function to get the cell value (for editing).
    /// </summary>
    [Parameter]
    public Func<TItem, object?>? ValueFunc { get; set; }

    /// <summary>
    /// Gets or sets a function to set the cell value (for editing).
    /// </summary>
    [Parameter]
    public Action<TItem, object?>? SetValueFunc { get; set; }

    /// <summary>
    /// Gets or sets a custom format function for displaying the cell value.
    /// </summary>
    [Parameter]
    public Func<object?, string>? FormatFunc { get; set; }

    /// <summary>
    /// Gets or sets the format string for the cell value (e.g., "C", "N0", "MM/dd/yyyy").
    /// </summary>
    [Parameter]
    public string? Format { get; set; }

    /// <summary>
    /// Gets or sets the type of the field for type-specific formatting and filtering.
    /// </summary>
    [Parameter]
    public Type? FieldType { get; set; }

    /// <summary>
    /// The column registers itself with an enclosing grid. Outside a grid this is null and the
    /// column stays unregistered.
    /// </summary>
    [CascadingParameter]
    internal SbDataGrid<TItem>? DataGrid { get; set; }

    /// <summary>
    /// The value source is chosen in priority order: ValueFunc, then the Field property, otherwise
    /// null. FormatFunc overrides Format and also receives null values. Format applies only to
    /// IFormattable values, for example 1234.5 with "N0" gives "1,235" in en-US. Any other value
    /// falls back to ToString, and null gives an empty string.
    /// </summary>
    public string GetDisplayValue(TItem item)
    {
        object? value = null;

        if (ValueFunc is not null)
        {
            value = ValueFunc(item);
        }
        else if (!string.IsNullOrEmpty(Field))
        {
            value = GetPropertyValue(item, Field);
        }

        if (FormatFunc is not null)
        {
            return FormatFunc(value);
        }

        if (!string.IsNullOrEmpty(Format) && value is IFormattable formattable)
        {
            // This uses the current culture, so the same format string renders differently per
            // user, for example "C" gives "$5.00" or "5,00 €".
            return formattable.ToString(Format, System.Globalization.CultureInfo.CurrentCulture);
        }

        return value?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Gets the raw value of the cell.
    /// </summary>
    public object? GetValue(TItem item)
    {
        if (ValueFunc is not null)
        {
            return ValueFunc(item);
        }

        // An unknown Field name yields null rather than an error, because the lookup returns no
        // property.
        if (!string.IsNullOrEmpty(Field))
        {
            return GetPropertyValue(item, Field);
        }
        return null;
    }

    /// <summary>
    /// Sets the value of the cell.
    /// </summary>
    public void SetValue(TItem item, object? value)
    {
        // SetValueFunc takes precedence. With neither SetValueFunc nor Field set, the call
        // silently does nothing.
        if (SetValueFunc is not null)
        {
            SetValueFunc(item, value);
        }
        else if (!string.IsNullOrEmpty(Field))
        {
            SetPropertyValue(item, Field, value);
        }
    }

    /// <summary>
    /// Gets the field type for type-specific operations.
    /// </summary>
    public Type GetFieldType()
    {
        // An explicit FieldType wins. Otherwise the declared property type is used, and string is
        // used when Field is missing or names no public property.
        if (FieldType is not null)
        {
            return FieldType;
        }

        if (!string.IsNullOrEmpty(Field))
        {
            // GetProperty is case-sensitive and throws AmbiguousMatchException if several
            // properties share the name, for example when an indexer or a hiding member is
            // involved.
            var prop = typeof(TItem).GetProperty(Field);
            if (prop is not null)
            {
                return prop.PropertyType;
            }
        }

        return typeof(string);
    }

    private static object? GetPropertyValue(TItem item, string propertyName)
    {
        if (item is null)
        {
            return null;
        }

        // Properties are resolved against the static type TItem, not the runtime type, so
        // properties only on a derived type are not found.
        var prop = typeof(TItem).GetProperty(propertyName);
        return prop?.GetValue(item);
    }

    private static void SetPropertyValue(TItem item, string propertyName, object? value)
    {
        if (item is null)
        {
            return;
        }

        var prop = typeof(TItem).GetProperty(propertyName);
        // Read-only or unknown properties are skipped silently instead of throwing.
        if (prop is not null && prop.CanWrite)
        {
            // Try to convert the value to the property type if needed
            if (value is not null && !prop.PropertyType.IsAssignableFrom(value.GetType()))
            {
                // Nullable targets are converted to their underlying type. For example, the string
                // "42" becomes int 42 for an int? property. Convert.ChangeType throws for values
                // that are not IConvertible or that cannot be parsed.
                var targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                value = Convert.ChangeType(value, targetType);
            }

            // Null is passed straight through, so a null on a non-nullable value-type property
            // leaves it at its default value.
            prop.SetValue(item, value);
        }
    }

    protected override void OnInitialized()
    {
        DataGrid?.AddColumn(this);
    }

    /// <summary>
    /// Gets the CSS text-align value for this column's alignment.
    /// </summary>
    public string GetAlignStyle()
    {
        // Anything other than Center or End, including the default enum value, maps to "start".
        return Align switch
        {
            SbColumnAlign.Center => "center",
            SbColumnAlign.End => "end",
            _ => "start"
        };
    }
}
