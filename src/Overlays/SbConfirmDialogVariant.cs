namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Tone of a confirm dialog; Default uses the primary colour and a help icon.
/// </summary>
public enum SbConfirmDialogVariant
{
    Default,
    Info,
    Warning,
    Danger
}
