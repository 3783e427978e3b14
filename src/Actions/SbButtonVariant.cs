namespace ValdeRa.VelneNix.Components.Actions;

/// <summary>
/// Visual style of a button; the lowercased name is the button's variant class.
/// </summary>
public enum SbButtonVariant
{
    Filled,
    Solid,
    Outline,
    Ghost
}
