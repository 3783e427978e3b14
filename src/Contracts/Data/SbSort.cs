namespace ValdeRa.VelneNix.Contracts.Data;

/// <summary>
/// A sort on one column.
/// </summary>
/// <param name="Field">The sorted column's field name.</param>
/// <param name="Direction">The sort order.</param>
public sealed record SbSort(string Field, SbSortDirection Direction);
