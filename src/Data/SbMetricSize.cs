namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Size of a metric's value text.
/// </summary>
public enum SbMetricSize
{
    Small,
    Medium,
    Large
}
