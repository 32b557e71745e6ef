using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Excel.Core;

/// <summary>
/// A defined name in Excel. LAMBDA helpers are named ranges whose RefersTo
/// starts with LAMBDA(; they can be invoked as functions: =MyHelper(1, A1, "mode").
/// </summary>
public record NamedRange
{
    public string Name { get; init; } = "";
    public string RefersTo { get; init; } = "";
    public string? Comment { get; init; }

    /// <summary>
    /// Cached resolved value of the named range.
    /// </summary>
    public object? Cached { get; init; }

    /// <summary>
    /// Leading '=' signs, then whitespace, are removed before the case-insensitive check, so "=
    /// lambda(x, x+1)" counts as a LAMBDA while "LAMBDA" without "(" does not.
    /// </summary>
    public bool IsLambda => ExcelFormulaPrefixes.Strip(RefersTo)
        .TrimStart('=')
        .TrimStart()
        .StartsWith("LAMBDA(", StringComparison.OrdinalIgnoreCase);
}
