namespace ValdeRa.VelneNix.Components;

/// <summary>
/// The shift, in pixels, that VelneNix.popover.constrainToViewport answers to keep a popover
/// inside the viewport.
/// </summary>
public class PopoverConstraintResult
{
    /// <summary>Horizontal shift in pixels.</summary>
    public int ShiftX { get; set; }

    /// <summary>Vertical shift in pixels.</summary>
    public int ShiftY { get; set; }
}
