namespace ValdeRa.VelneNix.Forms;

/// <summary>
/// How the editor's toolbar draws an item: a button, a select of options, or a separator.
/// </summary>
public enum SbEditorToolbarItemType
{
    Button,
    Select,
    Separator
}
