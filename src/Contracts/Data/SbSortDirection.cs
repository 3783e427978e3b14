namespace ValdeRa.VelneNix.Contracts.Data;

/// <summary>
/// Sort order of a column.
/// </summary>
public enum SbSortDirection
{
    Ascending,
    Descending
}
