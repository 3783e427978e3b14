namespace ValdeRa.VelneNix.Contracts.Data;

/// <summary>
/// One column filter, as a grid applies it or hands it to an ItemsProvider.
/// </summary>
/// <param name="Field">The filtered column's field name.</param>
/// <param name="Operator">The comparison.</param>
/// <param name="Value">The operand; the lower bound for Between.</param>
/// <param name="Value2">The upper bound for Between.</param>
public sealed record SbFilter(string Field, SbFilterOperator Operator, object? Value, object? Value2)
{
    /// <summary>A filter without operands, such as IsNull.</summary>
    public SbFilter(string field, SbFilterOperator @operator) : this(field, @operator, null, null) { }
}
