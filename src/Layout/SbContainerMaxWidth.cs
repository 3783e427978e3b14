namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Maximum width of a container; the lowercased name is the size class.
/// </summary>
public enum SbContainerMaxWidth
{
    Sm,
    Md,
    Lg,
    Xl,
    Full
}
