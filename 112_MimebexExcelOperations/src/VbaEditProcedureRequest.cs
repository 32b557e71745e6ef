namespace Mimebex.Excel.Operations;

/// <summary>
/// Request for vba edit procedure operation.
/// </summary>
public record VbaEditProcedureRequest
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
    /// Gets the Code.
    /// </summary>
    public required string Code { get; init; }

    /// <summary>
    /// Gets the Workbook.
    /// </summary>
    public string? Workbook { get; init; }
}
