namespace Mimebex.Excel.Operations;

/// <summary>
/// Request for vba run macro operation.
/// </summary>
public record VbaRunMacroRequest
{
    /// <summary>
    /// Gets the MacroName.
    /// </summary>
    public required string MacroName { get; init; }

    /// <summary>
    /// Gets the Args.
    /// </summary>
    public object[]? Args { get; init; }

    /// <summary>
    /// Gets the Workbook.
    /// </summary>
    public string? Workbook { get; init; }
}
