namespace Mimebex.Excel.WorkbookEngine;

/// <summary>A sheet's charts, and how a source range is plotted into one.</summary>
public interface IEngineCharts
{
    /// <summary>Reads a sheet's charts — each one's name, shape, position and source.</summary>
    IReadOnlyList<EngineChart> GetCharts(string sheet);
    /// <summary>Adds a chart on a sheet, plotting a source range. <paramref name="seriesBy"/>'s <c>Auto</c> picks by the range's shape and its <c>Columns</c>/<c>Rows</c> force it.</summary>
    EngineChart AddChart(string sheet, EngineChartType type, string source, EngineSeriesBy seriesBy, string position);
    /// <summary>Plots a chart from a new source range — the source replacing whatever it plotted before is all it changes.</summary>
    void SetChartData(string sheet, string chart, string source, EngineSeriesBy seriesBy);
    /// <summary>Updates a chart's name, shape and/or position — each a <c>null</c> that leaves it alone.</summary>
    void SetChart(string sheet, string chart, string? name, EngineChartType? type, string? position = null);
    /// <summary>Shows/hides a chart's title and/or replaces its text — each <c>null</c> leaves it alone.</summary>
    void SetChartTitle(string sheet, string chart, bool? visible, string? text = null);
    /// <summary>Shows/hides a chart's legend and/or moves it — each <c>null</c> leaves it alone.</summary>
    void SetChartLegend(string sheet, string chart, bool? visible, EngineLegendPosition? position);
    /// <summary>Reads one of a chart's axes — <see langword="null"/> when the chart has none.</summary>
    EngineChartAxis? GetChartAxis(string sheet, string chart, EngineAxisType type, EngineAxisGroup group);
    /// <summary>Applies one <c>EngineAxisChange</c> — each field's <see langword="null"/> leaves it alone — to one of a chart's axes; throws an <c>ArgumentException</c> subclass when the chart has no such axis (e.g. asking for the secondary axis pair of a single-axis chart).</summary>
    void SetChartAxis(string sheet, string chart, EngineAxisType type, EngineAxisGroup group, EngineAxisChange change);
    /// <summary>Adds a series at <paramref name="index"/>, with an optional <paramref name="name"/>.</summary>
    void AddChartSeries(string sheet, string chart, int index, string? name);
    /// <summary>Applies one <c>EngineSeriesChange</c> — each field's <see langword="null"/> leaves it alone — to the series at <paramref name="index"/>; throws an <c>ArgumentException</c> subclass when there's no series there.</summary>
    void SetChartSeries(string sheet, string chart, int index, EngineSeriesChange change);
    /// <summary>Deletes the series at <paramref name="index"/>.</summary>
    void DeleteChartSeries(string sheet, string chart, int index);
    /// <summary>Reads a series' full formatting — fill, stroke, marker, value labels, secondary-axis placement — <c>null</c> when <paramref name="index"/> is out of range.</summary>
    EngineSeriesStyle? GetChartSeriesStyle(string sheet, string chart, int index);
    /// <summary>Writes back a value from <see cref="GetChartSeriesStyle"/>'s own read — throws an <c>ArgumentException</c> subclass when <paramref name="index"/> is out of range, a <see langword="null"/> field leaves that piece of formatting alone.</summary>
    void SetChartSeriesStyle(string sheet, string chart, int index, EngineSeriesStyle style);
    /// <summary>Deletes a chart from its sheet.</summary>
    void DeleteChart(string sheet, string chart);
}
