namespace ValdeRa.VelneNix.Contracts.Data;

/// <summary>
/// What a data grid asks its ItemsProvider for: one page of the rows that match the filters, in
/// the given sort order.
/// </summary>
public sealed class SbDataRequest
{
    /// <summary>Zero-based page index.</summary>
    public int PageIndex { get; init; }

    /// <summary>Rows per page.</summary>
    public int PageSize { get; init; }

    /// <summary>Sorts to apply, in priority order.</summary>
    public IReadOnlyList<SbSort> Sorts { get; init; } = [];

    /// <summary>Filters that every returned row must match.</summary>
    public IReadOnlyList<SbFilter> Filters { get; init; } = [];

    /// <summary>Whether the response should carry the total number of matching rows.</summary>
    public bool IncludeTotalCount { get; init; }
}
