namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Cross-axis alignment of a stack's children.
/// </summary>
public enum SbAlign
{
    Start,
    Center,
    End,
    Stretch,
    Baseline
}
