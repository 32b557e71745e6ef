namespace Mimebex.Excel.Core;

/// <summary>
/// What Excel draws on a new chart when the definition leaves a setting unset, so a redraw puts
/// the same back instead of keeping whatever the chart had.
/// </summary>
public static class ChartDefaults
{
    /// <summary>
    /// Excel gives a chart of one series no legend (its title names the series), except a pie or
    /// doughnut, whose legend names the slices; a chart of several series gets a legend at the bottom.
    /// </summary>
    public static ChartLegendPlacement Legend(int seriesCount, SpreadsheetChartType chartType) =>
        seriesCount > 1 || chartType is SpreadsheetChartType.Pie or SpreadsheetChartType.PieExploded
            or SpreadsheetChartType.Pie3D or SpreadsheetChartType.Doughnut or SpreadsheetChartType.DoughnutExploded
            ? ChartLegendPlacement.Bottom
            : ChartLegendPlacement.None;

    /// <summary>Excel draws major gridlines for the primary value axis only.</summary>
    public static bool MajorGridlines(bool isValueAxis, ChartAxisGroup group) =>
        isValueAxis && group == ChartAxisGroup.Primary;
}
