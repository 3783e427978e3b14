using ValdeRa.VelneNix.Forms;

namespace ValdeRa.VelneNix.Contracts.Editors;

/// <summary>
/// A toolbar item that a host's <see cref="IRteToolbarService"/> contributes. An item with
/// OnClickAsync runs it (through ExecuteItemActionAsync) instead of the built-in handling of its Id.
/// </summary>
public class RteToolbarContributedItem : SbEditorToolbarItem
{
    /// <summary>The item's action.</summary>
    public Func<RteToolbarActionContext, Task>? OnClickAsync { get; set; }
}
