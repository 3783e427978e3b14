namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Severity of an alert; Danger is announced as an alert, the others as status.
/// </summary>
public enum SbAlertSeverity
{
    Info,
    Success,
    Warning,
    Danger
}
