namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Text alignment of a grid column.
/// </summary>
public enum SbColumnAlign
{
    Start,
    Center,
    End
}
