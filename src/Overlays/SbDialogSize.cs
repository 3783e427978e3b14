namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Width preset of a dialog.
/// </summary>
public enum SbDialogSize
{
    Sm,
    Md,
    Lg,
    Xl,
    Full
}
