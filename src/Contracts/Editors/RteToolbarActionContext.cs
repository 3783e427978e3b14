namespace ValdeRa.VelneNix.Contracts.Editors;

/// <summary>
/// What a contributed toolbar action gets to work on: the editor's id, the host's services, and
/// the editor operations the editor fills in.
/// </summary>
public class RteToolbarActionContext
{
    public RteToolbarActionContext(string? editorId, IServiceProvider services)
    {
        EditorId = editorId;
        Services = services;
    }

    /// <summary>The editor's id.</summary>
    public string? EditorId { get; }

    /// <summary>The host's services.</summary>
    public IServiceProvider Services { get; }

    /// <summary>Inserts HTML at the selection.</summary>
    public Func<string, Task>? InsertHtmlAsync { get; set; }

    /// <summary>Inserts an image (URL, alt text) at the selection.</summary>
    public Func<string, string?, Task>? InsertImageAsync { get; set; }

    /// <summary>Inserts a link (URL, text) at the selection.</summary>
    public Func<string, string?, Task>? InsertLinkAsync { get; set; }

    /// <summary>Answers the editor's HTML.</summary>
    public Func<Task<string?>>? GetHtmlAsync { get; set; }

    /// <summary>Answers the selected text.</summary>
    public Func<Task<string?>>? GetSelectionAsync { get; set; }
}
