using ValdeRa.VelneNix.Forms;

namespace ValdeRa.VelneNix.Interop;

/// <summary>
/// What the editor module needs to create an editor.
/// </summary>
public class SbEditorOptions
{
    /// <summary>Text shown while the editor is empty.</summary>
    public string? Placeholder { get; set; }

    /// <summary>Whether editing starts disabled.</summary>
    public bool ReadOnly { get; set; }

    /// <summary>The editor theme, such as "snow".</summary>
    public string Theme { get; set; } = "snow";

    /// <summary>"ltr" or "rtl".</summary>
    public string Direction { get; set; } = "ltr";

    /// <summary>How pasted content is cleaned.</summary>
    public SbPasteCleanupOptions PasteCleanup { get; set; } = SbPasteCleanupOptions.Default;
}
