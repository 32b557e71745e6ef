namespace Mimebex.Calc.Core;

/// <summary>Options passed to calc.</summary>
public sealed record CalcOptions
{
    /// <summary>
    /// Shared instance; since properties are init-only, variants are made by copying it with a
    /// with-expression.
    /// </summary>
    public static CalcOptions Default { get; } = new();
    /// <summary>
    /// Nullable; the default 30000 ms is 30 seconds.
    /// </summary>
    public int? TimeoutMs { get; init; } = 30000;
    public int MaxIterations { get; init; } = 100;
    /// <summary>Maximum number of rows for an array (spill) returned by the formula.</summary>
    public int MaxSpillRows { get; init; } = 1000;
    /// <summary>Maximum number of columns for an array (spill) returned by the formula.</summary>
    public int MaxSpillCols { get; init; } = 100;
    public string DecimalSeparator { get; init; } = ".";
}
