namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Main-axis distribution of a stack's children.
/// </summary>
public enum SbJustify
{
    Start,
    Center,
    End,
    SpaceBetween,
    SpaceAround,
    SpaceEvenly
}
