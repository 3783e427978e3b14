namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Edge or corner handle a resizable is dragged by.
/// </summary>
public enum SbResizeDirection
{
    Top,
    Right,
    Bottom,
    Left,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
