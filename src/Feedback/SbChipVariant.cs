namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Visual style of a chip.
/// </summary>
public enum SbChipVariant
{
    Filled,
    Outlined
}
