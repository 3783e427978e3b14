namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Raised when a grid row edit is saved. <see cref="SbRowEditEventArgs{TItem}.Item"/> is the
/// edited copy; setting Cancel keeps the row in edit mode and leaves the original unchanged.
/// </summary>
public class SbRowEditCompletedEventArgs<TItem> : SbRowEditEventArgs<TItem>
{
    /// <summary>The row's item as it was before the edit.</summary>
    public TItem OriginalItem { get; }

    /// <summary>Whether the edited row is a new one.</summary>
    public bool IsNewRow { get; }

    public SbRowEditCompletedEventArgs(TItem editedItem, TItem originalItem, string rowKey, int rowIndex, bool isNewRow)
        : base(editedItem, rowKey, rowIndex)
    {
        OriginalItem = originalItem;
        IsNewRow = isNewRow;
    }
}
