namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// How a data grid edits rows: not at all, a whole row inline, one cell at a time, or through a host-drawn popup.
/// </summary>
public enum SbEditMode
{
    None,
    Row,
    Cell,
    Popup
}
