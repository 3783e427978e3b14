namespace ValdeRa.VelneNix.Utilities.DateUtils;

/// <summary>
/// A date range picked in SbDateRangePicker; either end may still be open.
/// </summary>
/// <param name="Start">The first day of the range.</param>
/// <param name="End">The last day of the range, inclusive.</param>
public sealed record SbDateRange(DateOnly? Start, DateOnly? End);
