namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Edge a grid column sticks to while the table scrolls sideways.
/// </summary>
public enum SbColumnFreeze
{
    None,
    Start,
    End
}
