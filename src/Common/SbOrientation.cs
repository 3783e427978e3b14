namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Layout direction of a group of controls.
/// </summary>
public enum SbOrientation
{
    Horizontal,
    Vertical
}
