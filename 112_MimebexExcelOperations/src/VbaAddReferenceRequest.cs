/*
 * Request naming a reference to add, with an optional GUID and path; Major and Minor are zero when
 * not set.
 */
namespace Mimebex.Excel.Operations;

public record VbaAddReferenceRequest
{
	public required string Name { get; init; }

	public string? Guid { get; init; }
	public int Major { get; init; }
	public int Minor { get; init; }
	public string? Path { get; init; }
	public string? Workbook { get; init; }
}
