namespace Mimebex.Excel.Operations;

/// <summary>
/// Request for vba read procedure operation.
/// </summary>
public record VbaReadProcedureRequest
{
    /// <summary>
    /// Gets the ModuleName.
    /// </summary>
    public required string ModuleName { get; init; }

    /// <summary>
    /// Gets the ProcedureName.
    /// </summary>
    public required string ProcedureName { get; init; }

    /// <summary>
    /// Gets the Workbook.
    /// </summary>
    public string? Workbook { get; init; }
}
