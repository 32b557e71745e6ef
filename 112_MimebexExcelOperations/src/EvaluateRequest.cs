namespace Mimebex.Excel.Operations;

public record EvaluateRequest
{
	public required string Formula { get; init; }
	public string? Workbook { get; init; }
}
