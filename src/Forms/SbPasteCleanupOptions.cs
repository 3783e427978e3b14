namespace ValdeRa.VelneNix.Forms;

/// <summary>
/// How the editor cleans content pasted into it.
/// </summary>
public class SbPasteCleanupOptions
{
    /// <summary>Paste only the text, dropping every format.</summary>
    public bool PlainText { get; set; }

    /// <summary>Drop colours, backgrounds, fonts and sizes, keeping structure and emphasis.</summary>
    public bool RemoveStyles { get; set; } = true;

    /// <summary>Drop pasted images.</summary>
    public bool RemoveImages { get; set; }

    /// <summary>Styles removed, text formats and images kept.</summary>
    public static SbPasteCleanupOptions Default => new();
}
