namespace ValdeRa.VelneNix.Forms;

/// <summary>
/// The form in which SbRichTextEditor reads and reports its Value.
/// </summary>
public enum SbEditorMode
{
    Html,
    PlainText,
    Markdown
}
