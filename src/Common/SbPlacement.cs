namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Where a floating element (menu, popover, tooltip) sits relative to its anchor.
/// </summary>
public enum SbPlacement
{
    Top,
    TopStart,
    TopEnd,
    Bottom,
    BottomStart,
    BottomEnd
}

/// <summary>
/// CSS helpers for <see cref="SbPlacement"/>.
/// </summary>
public static class SbPlacementExtensions
{
    /// <summary>
    /// The placement as a kebab-case class modifier, for example "bottom-start".
    /// </summary>
    public static string ToCssClass(this SbPlacement placement) => placement switch
    {
        SbPlacement.Top => "top",
        SbPlacement.TopStart => "top-start",
        SbPlacement.TopEnd => "top-end",
        SbPlacement.Bottom => "bottom",
        SbPlacement.BottomStart => "bottom-start",
        SbPlacement.BottomEnd => "bottom-end",
        _ => "bottom"
    };
}
