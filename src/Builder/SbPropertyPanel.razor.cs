/*
 * Plain data types for a property editor: a property's definition, its selectable options, and the
 * arguments for a value change. The change arguments take their name from the attached definition.
 * A definition's Label is not stored separately but reads and writes Name. An option built from
 * just a label uses that label as its value.
 */
using System;
using System.Collections.Generic;

namespace ValdeRa.VelneNix.Components.Builder;

/// <summary>
/// Property change event arguments.
/// </summary>
public class SbPropertyChangeEventArgs : EventArgs
{
    public SbPropertyDefinition? Property { get; set; }
    /// <summary>
    /// With no Property attached this yields "".
    /// </summary>
    public string PropertyName => Property?.Name ?? string.Empty;
    public object? OldValue { get; set; }
    public object? NewValue { get; set; }
}

/// <summary>
/// Property definition.
/// </summary>
public class SbPropertyDefinition
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Setting Label overwrites Name, and reading Label returns Name, so the two can never differ.
    /// </summary>
    public string? Label { get => Name; set => Name = value!; }
    public string? Description { get; set; }
    public SbPropertyEditorType EditorType { get; set; }
    public object? Value { get; set; }
    public object? DefaultValue { get; set; }
    public string? Category { get; set; }
    public bool IsReadOnly { get; set; }
    public bool Required { get; set; }
    /// <summary>
    /// Null by default; nothing here fills it.
    /// </summary>
    public IEnumerable<SbPropertyOption>? Options { get; set; }

    /// <summary>Creates new property definition.</summary>
    public SbPropertyDefinition() { }

    /// <summary>Creates new property definition with data.</summary>
    public SbPropertyDefinition(string id, string name, SbPropertyEditorType editorType = SbPropertyEditorType.Text)
    {
        Id = id;
        Name = name;
        EditorType = editorType;
    }
}

/// <summary>
/// Property option for select/radio/checkbox.
/// </summary>
public class SbPropertyOption
{
    public string Label { get; set; } = string.Empty;
    public object? Value { get; set; }

    /// <summary>Creates new option.</summary>
    public SbPropertyOption() { }

    /// <summary>Creates new option with label.</summary>
    public SbPropertyOption(string label, object? value = null)
    {
        Label = label;
        // For example, new SbPropertyOption("Red") gives Value "Red"; an explicit null value also
        // falls back to the label.
        Value = value ?? label;
    }
}
