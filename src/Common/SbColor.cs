namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Colour role; Default adds no colour class, so the stylesheet's base colours apply.
/// </summary>
public enum SbColor
{
    Default,
    Primary,
    Secondary,
    Success,
    Warning,
    Danger,
    Info,
    Muted
}
