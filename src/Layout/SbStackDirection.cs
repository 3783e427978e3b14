namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Main axis of a stack.
/// </summary>
public enum SbStackDirection
{
    Row,
    Column
}
