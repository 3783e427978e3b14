namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Shape of a progress indicator: a bar or a ring.
/// </summary>
public enum SbProgressType
{
    Linear,
    Circular
}
