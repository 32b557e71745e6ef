namespace Mimebex.Excel.Core;

/// <summary>
/// Describes a new spreadsheet chart to create anchored to a worksheet
/// cell, backed by one or more series of values. The data is provided
/// explicitly (as A1 cell ranges) — the caller decides what data the chart plots.
/// </summary>
public record ChartDefinition
{
    /// <summary>
    /// What kind of chart to create — see <see cref="SpreadsheetChartType"/>.
    /// Deliberately separate from <see cref="ChartSeriesDefinition.ChartType"/>:
    /// a combo chart is one chart (one <see cref="ChartType"/>) whose series can
    /// each render as a different chart type (the series' own
    /// <see cref="ChartSeriesDefinition.ChartType"/>).
    /// </summary>
    // Required, no default — no sensible chart type to guess.
    public required SpreadsheetChartType ChartType { get; init; }

    /// <summary>
    /// Single-series convenience: a cell range holding the chart's values (e.g.
    /// <c>"G32"</c> or <c>"G32:H32"</c>). Mutually exclusive with
    /// <see cref="Series"/> — supply exactly one of the two.
    /// </summary>
    public string? SourceRange { get; init; }

    /// <summary>
    /// Multi-series form — one entry per data series, each defined independently
    /// (see <see cref="ChartSeriesDefinition.Name"/> and
    /// <see cref="ChartSeriesDefinition.ValuesRange"/>). Mutually exclusive with
    /// <see cref="SourceRange"/> — supply exactly one of the two.
    /// </summary>
    public IReadOnlyList<ChartSeriesDefinition>? Series { get; init; }

    /// <summary>
    /// An optional A1 cell <em>range</em> (e.g. <c>"F31:G31"</c>) whose formatted
    /// text supplies the chart's category axis labels — typically the cells holding
    /// the category (or date) of each data point, as live spreadsheet cells rather
    /// than hardcoded text. Labels and data are paired by position.
    /// <para>
    /// Omitted: the chart has no category axis labels — each data point is labeled
    /// by its position alone.
    /// </para>
    /// </summary>
    public string? CategoryRange { get; init; }

    /// <summary>
    /// An optional chart title. <see cref="ChartResult"/> returns only the new
    /// chart's <see cref="ChartResult.Id"/>.
    /// <para>
    /// Omitted: the chart has no title.
    /// </para>
    /// <para>
    /// When combined with a <strong>multi-series</strong> definition
    /// (<see cref="Series"/>), the title here applies chart-wide — it is
    /// <em>not</em> a single series' name (see
    /// <see cref="ChartSeriesDefinition.Name"/> for the per-series display name).
    /// </para>
    /// </summary>
    public string? Title { get; init; }

    /// <summary>
    /// The A1 cell address (e.g. <c>"H32"</c>) where the chart's top-left corner
    /// sits on the worksheet. A chart occupies the whole region between
    /// <see cref="Anchor"/> and <see cref="EndAnchor"/>.
    /// </summary>
    public string? Anchor { get; init; }

    /// <summary>
    /// The A1 cell address where the chart's bottom-right corner sits on the
    /// worksheet — the end of the anchor region that gives a chart its actual
    /// width and height instead of a single cell. Omitted: a default size relative
    /// to <see cref="Anchor"/> is used.
    /// </summary>
    public string? EndAnchor { get; init; }

    /// <summary>
    /// The chart's category axis — its title, scale, bounds, units and formatting.
    /// </summary>
    public ChartAxisSpec? CategoryAxis { get; init; }

    /// <summary>
    /// The primary value axis's title, scale, bounds, units and formatting — the
    /// axis every series plots against when its
    /// <see cref="ChartSeriesDefinition.AxisGroup"/> is left at
    /// <see cref="ChartAxisGroup.Primary"/>.
    /// </summary>
    public ChartAxisSpec? ValueAxis { get; init; }

    /// <summary>
    /// The secondary value axis's title, scale, bounds, units and formatting — the
    /// one shared axis every series whose <see cref="ChartSeriesDefinition.AxisGroup"/>
    /// is <see cref="ChartAxisGroup.Secondary"/> plots against.
    /// </summary>
    public ChartAxisSpec? SecondaryValueAxis { get; init; }

    /// <summary>
    /// Where to show the chart's legend, or <c>null</c> to omit it entirely.
    /// </summary>
    public ChartLegendPlacement? Legend { get; init; }
}
