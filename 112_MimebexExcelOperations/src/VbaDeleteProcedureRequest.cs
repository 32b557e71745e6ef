namespace Mimebex.Excel.Operations;

/// <summary>
/// Request for vba delete procedure operation.
/// </summary>
public record VbaDeleteProcedureRequest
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
    /// Gets the Kind.
    /// </summary>
    public string? Kind { get; init; }

    /// <summary>
    /// Gets the Workbook.
    /// </summary>
    public string? Workbook { get; init; }
}
