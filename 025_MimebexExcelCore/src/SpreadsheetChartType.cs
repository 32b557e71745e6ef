namespace Mimebex.Excel.Core;

/// <summary>
/// The kind of chart, in spreadsheet-native terms and independent of the producing library. Each
/// member corresponds to the Excel chart type of the same name.
/// </summary>
public enum SpreadsheetChartType
{
    ColumnClustered,
    ColumnStacked,
    ColumnStacked100,
    Column3D,
    BarClustered,
    BarStacked,
    BarStacked100,
    Bar3DClustered,
    Line,
    LineMarkers,
    LineStacked,
    LineStacked100,
    Line3D,
    Area,
    AreaStacked,
    AreaStacked100,
    Area3D,
    Pie,
    PieExploded,
    Pie3D,
    Doughnut,
    DoughnutExploded,
    XYScatter,
    XYScatterLines,
    XYScatterLinesNoMarkers,
    Radar,
    RadarMarkers,
    RadarFilled,
    Bubble,
    StockHLC,
    StockOHLC,
    StockVHLC,
    StockVOHLC
}
