namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Horizontal splits side by side (widths), Vertical one above the other (heights).
/// </summary>
public enum SbSplitOrientation
{
    Horizontal,
    Vertical
}
