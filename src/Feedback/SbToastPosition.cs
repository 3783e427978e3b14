namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Corner or edge of the viewport where toasts stack.
/// </summary>
public enum SbToastPosition
{
    TopLeft,
    TopCenter,
    TopRight,
    BottomLeft,
    BottomCenter,
    BottomRight
}
