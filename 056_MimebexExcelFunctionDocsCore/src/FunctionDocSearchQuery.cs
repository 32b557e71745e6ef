namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Query parameters for searching function documentation.
/// </summary>
public sealed record FunctionDocSearchQuery
{
    /// <summary>
    /// Gets the search text to match against function names, IDs, or descriptions.
    /// Performs case-insensitive substring matching.
    /// </summary>
    public string? Text { get; init; }

    /// <summary>
    /// Gets the category filter (e.g., "Excel.Functions.Date").
    /// </summary>
    public string? Category { get; init; }

    /// <summary>
    /// Gets tag filters. All specified tags must be present on matching functions.
    /// </summary>
    public IReadOnlyList<string>? Tags { get; init; }

    /// <summary>
    /// Gets a value indicating whether the query has any filters applied.
    /// </summary>
    public bool IsEmpty => string.IsNullOrWhiteSpace(Text) && 
                            string.IsNullOrWhiteSpace(Category) && 
                            (Tags == null || Tags.Count == 0);
}
