/*
 * Turns the charts stored in a workbook snapshot into calculated results, reading each series'
 * values and categories through a caller-supplied cell lookup. The public Of walks every sheet's
 * charts, the private Of builds each series, and Values parses a range reference and reads its
 * cells through the lookup.
 */
using System.Globalization;

using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Excel.Blueprints.Core.Calculation;

/// <summary>One calculated chart with its series values.</summary>
public sealed record BlueprintChartResult(
    string Sheet,
    SpreadsheetChartType Type,
    string? Title,
    ChartAxisSpec? CategoryAxis,
    ChartAxisSpec? ValueAxis,
    ChartAxisSpec? SecondaryValueAxis,
    IReadOnlyList<BlueprintChartSeries> Series)
{
    /// <summary>Project the charts in every blueprint sheet.</summary>
    public static IReadOnlyList<BlueprintChartResult> Of(
        ExcelStateSnapshot? snapshot,
        Func<int, int, object?> valueAt)
    {
        ArgumentNullException.ThrowIfNull(valueAt);
        // A null snapshot, or one with no charts, yields an empty list without reading any sheets.
        if (snapshot is null || snapshot.ChartCount == 0) return [];
        return snapshot.Sheets.SelectMany(sheet => sheet.Charts.Select(
            chart => Of(sheet.Name, chart, valueAt))).ToList();
    }

    private static BlueprintChartResult Of(
        string sheet, ChartDefinition chart, Func<int, int, object?> grid)
    {
        var series = (chart.Series ?? []).Select(s =>
        {
            // A series with no category range of its own falls back to the chart's; when both are
            // absent its categories list is empty.
            string? categories = s.CategoryRange ?? chart.CategoryRange;
            return new BlueprintChartSeries(
                s.Name,
                s.ValuesRange,
                Values(s.ValuesRange, grid),
                categories,
                categories is null ? [] : Values(categories, grid),
                s.AxisGroup,
                s.ChartType);
        }).ToList();
        return new BlueprintChartResult(
            sheet, chart.ChartType, chart.Title, chart.CategoryAxis,
            chart.ValueAxis, chart.SecondaryValueAxis, series);
    }

    private static IReadOnlyList<object?> Values(string range, Func<int, int, object?> grid)
    {
        // The sheet prefix is dropped before parsing. For example, "Data!$A$1:$A$3" keeps
        // "$A$1:$A$3", which becomes "A1:A3" once '$' is removed, so the grid lookup receives only
        // row and column.
        int bang = range.LastIndexOf('!');
        // A range that does not parse gives no values instead of throwing.
        if (!CellRange.TryParse(
            (bang >= 0 ? range[(bang + 1)..] : range).Replace("$", "", StringComparison.Ordinal),
            out var bounds))
            return [];
        // Normalizing orders the corners so the loops run forward. Values are added row by row, so
        // A1:B2 yields A1, B1, A2, B2.
        bounds = bounds.Normalized();
        var result = new List<object?>(bounds.RowCount * bounds.ColumnCount);
        for (int row = bounds.Start.Row; row <= bounds.End.Row; row++)
        for (int col = bounds.Start.Column; col <= bounds.End.Column; col++)
            result.Add(grid(row, col));
        return result;
    }

    /// <summary>Project one resolved chart cell as a number when it parses, else as text.</summary>
    public static object? Value(string? text, CultureInfo culture) =>
        string.IsNullOrEmpty(text) ? null :
        double.TryParse(
            text, NumberStyles.Float, culture, out double number) ? number : text;
}
