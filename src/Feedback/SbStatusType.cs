namespace ValdeRa.VelneNix.Components;

/// <summary>
/// State shown by a status pill.
/// </summary>
public enum SbStatusType
{
    Info,
    Success,
    Warning,
    Error
}
