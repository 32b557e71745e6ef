namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Lightweight summary of a function documentation entry.
/// Used for search results and listing operations.
/// </summary>
public sealed class FunctionDocSummary
{
    /// <summary>
    /// Gets the function identifier (e.g., "DATE.YEAR").
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Gets the function name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the function category (e.g., "Excel.Functions.Date").
    /// </summary>
    public required string Category { get; init; }

    /// <summary>
    /// Gets the function description.
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// Gets the search tags for this function.
    /// </summary>
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Gets the source of the documentation.
    /// </summary>
    public FunctionDocSource Source { get; init; }

    /// <summary>
    /// Creates a summary from a full function documentation entry.
    /// </summary>
    public static FunctionDocSummary FromFunctionDoc(FunctionDoc doc) => new()
    {
        Id = doc.Id,
        Name = doc.Metadata.Name,
        Category = doc.Metadata.Category,
        Description = doc.Metadata.Description,
        Tags = doc.Metadata.Tags,
        Source = doc.Source
    };
}
