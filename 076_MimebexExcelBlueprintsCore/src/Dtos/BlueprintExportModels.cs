namespace Mimebex.Excel.Blueprints.Core.Dtos;

/// <summary>
/// Defines the result of validating a blueprint file.
/// </summary>
/// <param name="IsValid">Indicates whether the blueprint is valid.</param>
/// <param name="Errors">The validation errors, if any.</param>
/// <param name="Warnings">The validation warnings, if any.</param>
public record BlueprintValidationResult(bool IsValid, IReadOnlyList<string> Errors, IReadOnlyList<string> Warnings);

/// <summary>
/// Defines the result of exporting a blueprint to HTML.
/// </summary>
public record BlueprintHtmlExport
{
    /// <summary>
    /// Gets the rendered HTML.
    /// </summary>
    public required string Html { get; init; }

    /// <summary>
    /// Gets the rendered CSS.
    /// </summary>
    public string Css { get; init; } = "";

    /// <summary>
    /// Gets the rendered chart markup, if any.
    /// </summary>
    public IReadOnlyList<string> Charts { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Defines options for exporting a blueprint to HTML.
/// </summary>
public record BlueprintHtmlExportOptions
{
    /// <summary>
    /// Gets a value indicating whether to include row headers.
    /// </summary>
    public bool ShowRowHeaders { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether to include column headers.
    /// </summary>
    public bool ShowColumnHeaders { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether to include formulas in the export.
    /// </summary>
    public bool ShowFormulas { get; init; } = false;
}
