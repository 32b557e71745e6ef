using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>
/// Renderer-neutral partial chart update. All fields are optional — null means 'leave that property alone'.
/// </summary>
public record ChartUpdate
{
	/// <summary>
	/// Init-only, so derive variants with a with-expression rather than changing a shared instance.
	/// </summary>
	public string? Title { get; init; }

	/// <summary>Renderer-neutral chart type.</summary>
	public SpreadsheetChartType? ChartType { get; init; }
}
