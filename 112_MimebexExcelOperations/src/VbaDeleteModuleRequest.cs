namespace Mimebex.Excel.Operations;

/// <summary>
/// Request for vba delete module operation.
/// </summary>
public record VbaDeleteModuleRequest
{
    /// <summary>
    /// Gets the ModuleName.
    /// </summary>
    public required string ModuleName { get; init; }

    /// <summary>
    /// Gets the Workbook.
    /// </summary>
    public string? Workbook { get; init; }
}
