using System;

namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Represents a filter tag displayed in the filter panel.
/// </summary>
public class SbFilterTag
{
    /// <summary>Gets or sets the unique identifier for this filter tag.</summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>Alias for Id, for compatibility.</summary>
    public string Key { get => Id; set => Id = value; }

    /// <summary>Gets or sets the display label for this filter.</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>Gets or sets the filter value.</summary>
    public object? Value { get; set; }

    /// <summary>Gets or sets the field name this filter applies to.</summary>
    public string? Field { get; set; }

    /// <summary>
    /// The parameterless constructor keeps the generated Guid Id and an empty Label, for object
    /// initialisers.
    /// </summary>
    public SbFilterTag() { }

    /// <summary>
    /// Each instance gets a fresh Guid Id, so two tags with equal label, value and field are still
    /// distinct unless Id or Key is set.
    /// </summary>
    public SbFilterTag(string label, object? value = null, string? field = null)
    {
        Label = label;
        Value = value;
        Field = field;
    }
}
