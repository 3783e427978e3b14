namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Size of the gap a spacer leaves.
/// </summary>
public enum SbSpacerSize
{
    ExtraSmall,
    Small,
    Medium,
    Large,
    ExtraLarge
}
