namespace Mimebex.Excel.Operations;

/// <summary>
/// Request for vba insert procedure operation.
/// </summary>
public record VbaInsertProcedureRequest
{
    /// <summary>
    /// Gets the ModuleName.
    /// </summary>
    public required string ModuleName { get; init; }

    /// <summary>
    /// Gets the Code.
    /// </summary>
    public required string Code { get; init; }

    /// <summary>
    /// Gets the Workbook.
    /// </summary>
    public string? Workbook { get; init; }
}
