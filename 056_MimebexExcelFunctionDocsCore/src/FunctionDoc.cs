using Mimebex.Content.Core;

namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Rich documentation model for an Excel function.
/// </summary>
public sealed class FunctionDoc : ContentPage<FunctionDocMetadata>
{
    /// <summary>
    /// Gets the function identifier (e.g., "DATE.YEAR").
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Gets the detailed description of the function.
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Gets the function syntax (e.g., "YEAR(serial_number)").
    /// </summary>
    public string Syntax { get; init; } = string.Empty;

    /// <summary>
    /// Gets the function parameters with their descriptions and units.
    /// </summary>
    public IReadOnlyList<FunctionDocParameter> Parameters { get; init; } = Array.Empty<FunctionDocParameter>();

    /// <summary>
    /// Gets the function theory (detailed explanation).
    /// </summary>
    public string? Theory { get; init; }

    /// <summary>
    /// Gets the list of reference IDs for cross-linking.
    /// </summary>
    public IReadOnlyList<string> References { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Gets the function title from metadata for convenience.
    /// </summary>
    public string Title => Metadata.Title;

    /// <summary>
    /// Gets the source of the documentation.
    /// </summary>
    public FunctionDocSource Source { get; init; }

    /// <summary>
    /// Gets whether this function has complete documentation.
    /// </summary>
    public bool IsFullyDocumented => !string.IsNullOrWhiteSpace(Theory) || References.Count > 0;
}
