namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Size scale shared by buttons, icons, chips, switches, progress and form fields.
/// </summary>
public enum SbSize
{
    Sm,
    Md,
    Lg
}
