/*
 * Request to trace the formula links of a required cell; unless set, it traces both precedents and
 * dependents.
 */
namespace Mimebex.Excel.Operations;

public record TraceFormulaRequest
{
	public required string Cell { get; init; }
	public string? Workbook { get; init; }
	public TraceDirection Direction { get; init; } = TraceDirection.Both;
}

public enum TraceDirection
{
	Precedents,
	Dependents,
	Both
}
