/*
 * Immutable request pairing an optional column with a width and an optional row with a height,
 * plus optional sheet and workbook.
 */
namespace Mimebex.Excel.Operations;

public record ResizeRequest
{
	public string? SheetName { get; init; }

	public int? Column { get; init; }
	public double? Width { get; init; }

	public int? Row { get; init; }
	public double? Height { get; init; }

	public string? Workbook { get; init; }
}
