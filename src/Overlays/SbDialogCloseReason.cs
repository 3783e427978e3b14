namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Why a dialog closed.
/// </summary>
public enum SbDialogCloseReason
{
    CloseButton,
    Escape,
    Backdrop
}
