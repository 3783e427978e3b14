/*
 * Carries one cell edit on top of the row data held by the base args: the field name, the value
 * before the edit and the new value.
 */
namespace ValdeRa.VelneNix.Components.Data;

/// <summary>
/// Event args for cell edit events.
/// </summary>
public class SbCellEditEventArgs<TItem> : SbRowEditEventArgs<TItem>
{
    public string Field { get; }
    public object? OldValue { get; }
    /// <summary>
    /// Unlike OldValue, this has a public setter, so code that receives these args can replace it.
    /// </summary>
    public object? NewValue { get; set; }

    public SbCellEditEventArgs(TItem item, string rowKey, int rowIndex, string field, object? oldValue, object? newValue)
        : base(item, rowKey, rowIndex)
    {
        Field = field;
        OldValue = oldValue;
        NewValue = newValue;
    }
}
