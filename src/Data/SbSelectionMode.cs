namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Row selection in a data grid.
/// </summary>
public enum SbSelectionMode
{
    None,
    SingleRow,
    MultipleRows
}
