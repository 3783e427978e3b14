namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Edge of the screen a drawer slides in from.
/// </summary>
public enum SbDrawerPlacement
{
    Start,
    End,
    Top,
    Bottom
}
