namespace Mimebex.Excel.Core;

/// <summary>
/// Returned by <c>IChartService.AddChartAsync</c>: the new chart's part's
/// relationship identifier on the worksheet part, which can be used as a
/// <c>Chart.Id</c> later to find or delete the chart.
/// </summary>
public record ChartResult
{
    /// <summary>The new chart's relationship identifier — usable app-layer as a <c>Chart.Id</c>.</summary>
    public required string Id { get; init; }
}
