namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Row height preset of a data grid: Compact 32px, Default 48px, Comfortable 56px.
/// </summary>
public enum SbDataGridDensity
{
    Default,
    Compact,
    Comfortable
}
