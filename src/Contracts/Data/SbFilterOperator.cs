namespace ValdeRa.VelneNix.Contracts.Data;

/// <summary>
/// How a filter compares a column's value with its operand(s).
/// </summary>
public enum SbFilterOperator
{
    Equals,
    NotEquals,
    Contains,
    StartsWith,
    EndsWith,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual,
    /// <summary>Value and Value2 are the inclusive bounds.</summary>
    Between,
    /// <summary>Value is a comma-separated list of accepted texts.</summary>
    In,
    IsNull,
    IsNotNull
}
