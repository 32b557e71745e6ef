/*
 * Describes changes to one chart series as a record whose nullable, init-only properties may each
 * be left unset.
 */
namespace Mimebex.Excel.WorkbookEngine;

public sealed record EngineSeriesChange
{
    public string? Name { get; init; }

    public EngineChartType? Type { get; init; }

    public EngineAxisGroup? AxisGroup { get; init; }

    public string? Values { get; init; }

    public string? Categories { get; init; }

    public string? BubbleSizes { get; init; }
}
