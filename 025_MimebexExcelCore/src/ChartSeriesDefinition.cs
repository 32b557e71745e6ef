namespace Mimebex.Excel.Core;

/// <summary>
/// One data series of a chart — a display name plus the cell range holding its
/// values. Used by <see cref="ChartDefinition.Series"/>.
/// </summary>
public record ChartSeriesDefinition
{
    /// <summary>
    /// The series' display name (shown in the legend) — supplied by the caller as its
    /// own property, independently of <see cref="ValuesRange"/>: a series is not
    /// required to be named after its own first value cell.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// A cell range holding this series' values, e.g. <c>"G32"</c> or
    /// <c>"G32:H32"</c> — a range on the same worksheet the chart is anchored to.
    /// </summary>
    public required string ValuesRange { get; init; }

    /// <summary>
    /// An optional per-series override of <see cref="ChartDefinition.CategoryRange"/> —
    /// a different cell range supplying this series' category labels, instead of the
    /// chart-wide one shared by every series.
    /// </summary>
    public string? CategoryRange { get; init; }

    /// <summary>
    /// Which of the chart's two value axes this series plots against — see
    /// <see cref="ChartAxisGroup"/>. Defaults to <see cref="ChartAxisGroup.Primary"/>.
    /// </summary>
    /// <remarks>
    /// Every series set to <see cref="ChartAxisGroup.Secondary"/> shares the one
    /// secondary value axis described by <see cref="ChartDefinition.SecondaryValueAxis"/>.
    /// </remarks>
    public ChartAxisGroup AxisGroup { get; init; }

    /// <summary>
    /// An optional per-series chart type override — which
    /// <see cref="SpreadsheetChartType"/> this series itself renders as, independently
    /// of <see cref="ChartDefinition.ChartType"/> (the chart's own, overall type).
    /// <c>null</c> (the default) means "no per-series override — this series uses the
    /// chart's own <see cref="ChartDefinition.ChartType"/>".
    /// <para>
    /// Used to build a <strong>combo chart</strong> — for example a bar series and a
    /// line series sharing one plot area and one category axis.
    /// </para>
    /// </summary>
    public SpreadsheetChartType? ChartType { get; init; }

    /// <summary>
    /// An optional cell range supplying this series' bubble sizes — only meaningful
    /// for a bubble chart series.
    /// </summary>
    public string? BubbleSizeRange { get; init; }

    /// <summary>
    /// This series' own render settings, or <c>null</c> to leave the spreadsheet's
    /// defaults in place.
    /// </summary>
    public ChartSeriesStyle? Style { get; init; }
}
