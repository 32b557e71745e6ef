/*
 * Immutable search request with a required query and an optional workbook; unless set, it searches
 * the current sheet, in both values and formulas, for up to 50 results.
 */
namespace Mimebex.Excel.Operations;

public record SearchRequest
{
	public required string Query { get; init; }
	public string? Workbook { get; init; }

	public SearchScope Scope { get; init; } = SearchScope.CurrentSheet;
	public SearchTarget SearchIn { get; init; } = SearchTarget.Both;
	public int MaxResults { get; init; } = 50;
}

public enum SearchScope
{
	CurrentSheet,
	AllSheets
}

public enum SearchTarget
{
	Values,
	Formulas,
	Both
}
