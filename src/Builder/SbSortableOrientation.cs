namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Direction of a sortable list.
/// </summary>
public enum SbSortableOrientation
{
    Vertical,
    Horizontal
}
