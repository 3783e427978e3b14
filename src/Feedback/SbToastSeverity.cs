namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Severity of a toast.
/// </summary>
public enum SbToastSeverity
{
    Info,
    Success,
    Warning,
    Error
}
