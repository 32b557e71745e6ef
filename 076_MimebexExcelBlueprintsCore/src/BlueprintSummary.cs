namespace Mimebex.Excel.Blueprints.Core;

/// <summary>
/// Summary information about a blueprint for search results.
/// </summary>
public record BlueprintSummary(
    string Id,
    string Name,
    string Category,
    string? Description,
    string Type,
    IReadOnlyList<string> Tags,
    IReadOnlyList<string> RequiredFunctions)
{
    /// <summary>
    /// Creates a summary from an ExcelBlueprint.
    /// </summary>
    public static BlueprintSummary FromExcelBlueprint(Core.Canonical.ExcelBlueprint blueprint) => new(
        blueprint.Id,
        blueprint.Metadata.Name,
        blueprint.Metadata.Category,
        blueprint.Metadata.Description ?? GetFirstLine(blueprint.Docs.Description),
        blueprint.Metadata.Type,
        blueprint.Metadata.Tags,
        blueprint.Metadata.RequiredFunctions);

    /// <summary>
    /// Null text gives null. Splitting only on '\n' works for CRLF text too, because Trim removes
    /// the trailing '\r' along with surrounding whitespace.
    /// </summary>
    private static string? GetFirstLine(string? text) =>
        text?.Split('\n').FirstOrDefault()?.Trim();
}
