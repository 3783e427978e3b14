namespace ValdeRa.VelneNix.Forms;

/// <summary>
/// One option of a select toolbar item. LabelKey, when set, names a text in VelneNixResource and
/// wins over Label.
/// </summary>
public class SbEditorToolbarOption
{
    /// <summary>The format value the option applies; "False" removes the format.</summary>
    public object? Value { get; set; }

    /// <summary>The option's text.</summary>
    public string? Label { get; set; }

    /// <summary>The resource key of the option's text.</summary>
    public string? LabelKey { get; set; }
}
