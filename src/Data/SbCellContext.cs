namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// What a column's CellTemplate or EditTemplate receives for one cell.
/// </summary>
public class SbCellContext<TItem>
{
    /// <summary>The row's item; the edit copy while the row is being edited.</summary>
    public TItem Item { get; }

    /// <summary>The row's index on the current page.</summary>
    public int RowIndex { get; }

    /// <summary>The cell's column.</summary>
    public SbColumn<TItem> Column { get; }

    public SbCellContext(TItem item, int rowIndex, SbColumn<TItem> column)
    {
        Item = item;
        RowIndex = rowIndex;
        Column = column;
    }
}
