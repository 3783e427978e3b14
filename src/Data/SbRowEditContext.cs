namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// The row a grid is editing: the original item and the copy that editors change until Save.
/// </summary>
public class SbRowEditContext<TItem>
{
    /// <summary>The row's item as shown before the edit.</summary>
    public TItem Item { get; }

    /// <summary>The copy that editors change.</summary>
    public TItem EditItem { get; }

    /// <summary>The row's key.</summary>
    public string RowKey { get; }

    /// <summary>The row's index on the current page.</summary>
    public int RowIndex { get; }

    /// <summary>Whether the row is a new one.</summary>
    public bool IsNewRow { get; }

    public SbRowEditContext(TItem item, TItem editItem, string rowKey, int rowIndex, bool isNewRow)
    {
        Item = item;
        EditItem = editItem;
        RowKey = rowKey;
        RowIndex = rowIndex;
        IsNewRow = isNewRow;
    }
}
