namespace ValdeRa.VelneNix.Contracts.Editors;

/// <summary>
/// A host's source of editor toolbar items, used by SbRichTextEditor when UseToolbarContributors
/// is set. The host registers its implementation as a service; the library holds none.
/// </summary>
public interface IRteToolbarService
{
    /// <summary>The whole toolbar for an editor, with or without the default items.</summary>
    Task<List<RteToolbarContributedItem>> GetToolbarItemsAsync(string? editorId, bool includeDefaultItems);

    /// <summary>The contributed items for an editor; those with OnClickAsync handle their clicks.</summary>
    Task<List<RteToolbarContributedItem>> GetContributedItemsAsync(string? editorId);

    /// <summary>Runs a contributed item's action.</summary>
    Task ExecuteItemActionAsync(RteToolbarContributedItem item, RteToolbarActionContext context);
}
