namespace ValdeRa.VelneNix.Forms;

/// <summary>
/// A toolbar item of SbRichTextEditor: a format button or select, an action (undo, redo, clean),
/// or a separator. The static presets make up the default toolbar; each call gives a new item.
/// </summary>
public class SbEditorToolbarItem
{
    /// <summary>Identifies the item, for example "bold".</summary>
    public string Id { get; set; } = "";

    /// <summary>How the toolbar draws the item.</summary>
    public SbEditorToolbarItemType Type { get; set; }

    /// <summary>Whether the item is a separator.</summary>
    public bool IsSeparator => Type == SbEditorToolbarItemType.Separator;

    /// <summary>The editor format the item applies, such as "bold", "list" or "header".</summary>
    public string? Format { get; set; }

    /// <summary>The value a button applies with its format, such as true or "ordered".</summary>
    public object? FormatValue { get; set; }

    /// <summary>An action to run instead of a format: "undo", "redo" or "clean".</summary>
    public string? CustomAction { get; set; }

    /// <summary>The options of a select item.</summary>
    public IReadOnlyList<SbEditorToolbarOption>? Options { get; set; }

    /// <summary>A key of the icon table to draw.</summary>
    public string? IconName { get; set; }

    /// <summary>Text drawn when there is no IconName.</summary>
    public string? Icon { get; set; }

    /// <summary>The item's tooltip.</summary>
    public string? Tooltip { get; set; }

    /// <summary>
    /// A button preset. The icon table has no drawings, so presets show a text glyph. Without an
    /// action the button applies its format (the id unless given) with true unless a value is given.
    /// </summary>
    private static SbEditorToolbarItem Button(string id, string tooltip, string icon, string? format = null, object? formatValue = null, string? action = null) =>
        new() { Id = id, Tooltip = tooltip, Icon = icon, Format = action is null ? format ?? id : null, FormatValue = action is null ? formatValue ?? true : null, CustomAction = action };

    /// <summary>A select preset applying its format (the id) with the chosen option's value.</summary>
    private static SbEditorToolbarItem Select(string id, string tooltip, params SbEditorToolbarOption[] options) =>
        new() { Id = id, Type = SbEditorToolbarItemType.Select, Format = id, Tooltip = tooltip, Options = options };

    private static SbEditorToolbarOption Option(string value, string labelKey) => new() { Value = value, LabelKey = labelKey };

    public static SbEditorToolbarItem Undo => Button("undo", "Undo", "↶", action: "undo");
    public static SbEditorToolbarItem Redo => Button("redo", "Redo", "↷", action: "redo");
    public static SbEditorToolbarItem Separator => new() { Id = "separator", Type = SbEditorToolbarItemType.Separator };

    public static SbEditorToolbarItem Header => Select("header", "Heading",
        Option("False", "Editor_Normal"), Option("1", "Editor_Heading1"), Option("2", "Editor_Heading2"), Option("3", "Editor_Heading3"));

    public static SbEditorToolbarItem Bold => Button("bold", "Bold", "B");
    public static SbEditorToolbarItem Italic => Button("italic", "Italic", "I");
    public static SbEditorToolbarItem Underline => Button("underline", "Underline", "U");
    public static SbEditorToolbarItem Strike => Button("strike", "Strikethrough", "S");
    public static SbEditorToolbarItem OrderedList => Button("ordered-list", "Numbered list", "1.", format: "list", formatValue: "ordered");
    public static SbEditorToolbarItem BulletList => Button("bullet-list", "Bulleted list", "•", format: "list", formatValue: "bullet");

    public static SbEditorToolbarItem Align => Select("align", "Alignment",
        Option("False", "Editor_AlignLeft"), Option("center", "Editor_AlignCenter"), Option("right", "Editor_AlignRight"), Option("justify", "Editor_AlignJustify"));

    public static SbEditorToolbarItem Link => Button("link", "Insert link", "Link");
    public static SbEditorToolbarItem Image => Button("image", "Insert image", "Image");
    public static SbEditorToolbarItem Blockquote => Button("blockquote", "Quote", "❝");
    public static SbEditorToolbarItem CodeBlock => Button("code-block", "Code block", "</>");
    public static SbEditorToolbarItem Clean => Button("clean", "Clear formatting", "Tx", action: "clean");
}
