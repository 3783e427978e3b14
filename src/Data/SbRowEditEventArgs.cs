namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Raised when a grid row is about to be edited; setting <see cref="Cancel"/> vetoes it.
/// </summary>
public class SbRowEditEventArgs<TItem>
{
    /// <summary>The row's item.</summary>
    public TItem Item { get; }

    /// <summary>The row's key.</summary>
    public string RowKey { get; }

    /// <summary>The row's index on the current page.</summary>
    public int RowIndex { get; }

    /// <summary>Set to true to stop the edit.</summary>
    public bool Cancel { get; set; }

    public SbRowEditEventArgs(TItem item, string rowKey, int rowIndex)
    {
        Item = item;
        RowKey = rowKey;
        RowIndex = rowIndex;
    }
}
