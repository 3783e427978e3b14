namespace ValdeRa.VelneNix.Components;

/// <summary>
/// Raised before a context menu opens; setting <see cref="Cancel"/> keeps it closed.
/// </summary>
public class SbContextMenuEventArgs
{
    /// <summary>Pointer X in viewport coordinates.</summary>
    public double X { get; set; }

    /// <summary>Pointer Y in viewport coordinates.</summary>
    public double Y { get; set; }

    /// <summary>Set to true to stop the menu from opening.</summary>
    public bool Cancel { get; set; }
}
