/*
 * Immutable request data: a required source cell and fill range, plus an optional workbook.
 */
namespace Mimebex.Excel.Operations;

public record FillFormulaRequest
{
    public required string SourceCell { get; init; }
    public required string FillRange { get; init; }
    public string? Workbook { get; init; }
}
