using Mimebex.Content.Core;

namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Metadata for a function documentation page.
/// Extends ContentPageMeta with function-specific properties.
/// </summary>
public sealed class FunctionDocMetadata : ContentPageMeta
{
    /// <summary>
    /// Gets the function name.
    /// </summary>
    public required string Function { get; init; }
    
    /// <summary>
    /// Gets the function name. Alias for Title in the base type.
    /// </summary>
    public string Name => Title;

    /// <summary>
    /// Gets the function category (e.g., "Date", "Math", "Text").
    /// </summary>
    public string Category { get; init; } = "Uncategorized";
}
