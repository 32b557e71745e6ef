namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Result of a function documentation search operation.
/// </summary>
/// <param name="Functions">The list of matching functions.</param>
/// <param name="TotalCount">The total number of matching functions.</param>
public sealed record FunctionDocSearchResult(
    IReadOnlyList<FunctionDocSummary> Functions,
    int TotalCount);
