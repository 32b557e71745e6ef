/*
 * Carries a required range string and an optional workbook for a read.
 */
namespace Mimebex.Excel.Operations;

public record ReadRangeRequest
{
	public required string Range { get; init; }
	public string? Workbook { get; init; }
}
