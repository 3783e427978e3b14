namespace ValdeRa.VelneNix.Contracts.Data;

/// <summary>
/// An ItemsProvider's answer to an <see cref="SbDataRequest"/>.
/// </summary>
public sealed class SbDataResponse<TItem>
{
    /// <summary>The rows of the requested page.</summary>
    public IReadOnlyList<TItem> Items { get; init; } = [];

    /// <summary>All matching rows across pages; null when not counted.</summary>
    public long? TotalCount { get; init; }
}
