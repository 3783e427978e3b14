namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Shape of a skeleton placeholder.
/// </summary>
public enum SbSkeletonVariant
{
    Text,
    Rectangular,
    Rounded,
    Circular
}
