namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Editor a property panel renders for a property.
/// </summary>
public enum SbPropertyEditorType
{
    Text,
    Number,
    Checkbox,
    Select,
    Color
}
