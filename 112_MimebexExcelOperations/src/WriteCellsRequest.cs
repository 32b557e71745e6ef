/*
 * Write request holding a start cell and the values as a JSON string; overwriting stays off unless
 * set.
 */
namespace Mimebex.Excel.Operations;

public record WriteCellsRequest
{
	public required string StartCell { get; init; }

	public required string ValuesJson { get; init; }

	public string? Workbook { get; init; }

	public bool AllowOverwrite { get; init; }
}
