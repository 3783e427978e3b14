namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Severity of a banner.
/// </summary>
public enum SbBannerSeverity
{
    Info,
    Success,
    Warning,
    Error
}
