using Microsoft.Office.Interop.Excel;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Interop
{
  /// <summary>
  /// Keeps the two switches in step, so that a type that maps out and back returns unchanged.
  /// </summary>
  internal static class ChartTypeMapper
  {
    /// <summary>
    /// The discard arm also catches any SpreadsheetChartType value cast from an integer with no
    /// named arm. Such values silently produce a clustered column chart rather than an error. A
    /// case added here needs its mirror in MapChartTypeReverse, or charts of that type come back as
    /// ColumnClustered.
    /// </summary>
    internal static XlChartType MapChartType(SpreadsheetChartType chartType) => chartType switch
    {
      SpreadsheetChartType.ColumnClustered => XlChartType.xlColumnClustered,
      SpreadsheetChartType.ColumnStacked => XlChartType.xlColumnStacked,
      SpreadsheetChartType.ColumnStacked100 => XlChartType.xlColumnStacked100,
      SpreadsheetChartType.Column3D => XlChartType.xl3DColumn,
      SpreadsheetChartType.BarClustered => XlChartType.xlBarClustered,
      SpreadsheetChartType.BarStacked => XlChartType.xlBarStacked,
      SpreadsheetChartType.BarStacked100 => XlChartType.xlBarStacked100,
      SpreadsheetChartType.Bar3DClustered => XlChartType.xl3DBarClustered,
      SpreadsheetChartType.Line => XlChartType.xlLine,
      SpreadsheetChartType.LineMarkers => XlChartType.xlLineMarkers,
      SpreadsheetChartType.LineStacked => XlChartType.xlLineStacked,
      SpreadsheetChartType.LineStacked100 => XlChartType.xlLineStacked100,
      SpreadsheetChartType.Line3D => XlChartType.xl3DLine,
      SpreadsheetChartType.Area => XlChartType.xlArea,
      SpreadsheetChartType.AreaStacked => XlChartType.xlAreaStacked,
      SpreadsheetChartType.AreaStacked100 => XlChartType.xlAreaStacked100,
      SpreadsheetChartType.Area3D => XlChartType.xl3DArea,
      SpreadsheetChartType.Pie => XlChartType.xlPie,
      SpreadsheetChartType.PieExploded => XlChartType.xlPieExploded,
      SpreadsheetChartType.Pie3D => XlChartType.xl3DPie,
      SpreadsheetChartType.Doughnut => XlChartType.xlDoughnut,
      SpreadsheetChartType.DoughnutExploded => XlChartType.xlDoughnutExploded,
      SpreadsheetChartType.XYScatter => XlChartType.xlXYScatter,
      SpreadsheetChartType.XYScatterLinesNoMarkers => XlChartType.xlXYScatterLinesNoMarkers,
      SpreadsheetChartType.XYScatterLines => XlChartType.xlXYScatterLines,
      SpreadsheetChartType.Radar => XlChartType.xlRadar,
      SpreadsheetChartType.RadarMarkers => XlChartType.xlRadarMarkers,
      SpreadsheetChartType.RadarFilled => XlChartType.xlRadarFilled,
      SpreadsheetChartType.Bubble => XlChartType.xlBubble,
      SpreadsheetChartType.StockHLC => XlChartType.xlStockHLC,
      SpreadsheetChartType.StockOHLC => XlChartType.xlStockOHLC,
      SpreadsheetChartType.StockVHLC => XlChartType.xlStockVHLC,
      SpreadsheetChartType.StockVOHLC => XlChartType.xlStockVOHLC,
      _ => XlChartType.xlColumnClustered
    };

    /// <summary>
    /// Any Excel type not listed here becomes ColumnClustered, including 3D variants other than those mapped
    /// below and cone, cylinder, pyramid and surface charts. Reading a chart and writing it back
    /// can therefore change its type to a clustered column chart. Each Excel type appears once, so
    /// for the 33 listed pairs this switch is the exact inverse of MapChartType.
    /// </summary>
    internal static SpreadsheetChartType MapChartTypeReverse(XlChartType chartType) => chartType switch
    {
      XlChartType.xlColumnClustered => SpreadsheetChartType.ColumnClustered,
      XlChartType.xlColumnStacked => SpreadsheetChartType.ColumnStacked,
      XlChartType.xlColumnStacked100 => SpreadsheetChartType.ColumnStacked100,
      XlChartType.xl3DColumn => SpreadsheetChartType.Column3D,
      XlChartType.xlBarClustered => SpreadsheetChartType.BarClustered,
      XlChartType.xlBarStacked => SpreadsheetChartType.BarStacked,
      XlChartType.xlBarStacked100 => SpreadsheetChartType.BarStacked100,
      XlChartType.xl3DBarClustered => SpreadsheetChartType.Bar3DClustered,
      XlChartType.xlLine => SpreadsheetChartType.Line,
      XlChartType.xlLineMarkers => SpreadsheetChartType.LineMarkers,
      XlChartType.xlLineStacked => SpreadsheetChartType.LineStacked,
      XlChartType.xlLineStacked100 => SpreadsheetChartType.LineStacked100,
      XlChartType.xl3DLine => SpreadsheetChartType.Line3D,
      XlChartType.xlArea => SpreadsheetChartType.Area,
      XlChartType.xlAreaStacked => SpreadsheetChartType.AreaStacked,
      XlChartType.xlAreaStacked100 => SpreadsheetChartType.AreaStacked100,
      XlChartType.xl3DArea => SpreadsheetChartType.Area3D,
      XlChartType.xlPie => SpreadsheetChartType.Pie,
      XlChartType.xlPieExploded => SpreadsheetChartType.PieExploded,
      XlChartType.xl3DPie => SpreadsheetChartType.Pie3D,
      XlChartType.xlDoughnut => SpreadsheetChartType.Doughnut,
      XlChartType.xlDoughnutExploded => SpreadsheetChartType.DoughnutExploded,
      XlChartType.xlXYScatter => SpreadsheetChartType.XYScatter,
      XlChartType.xlXYScatterLinesNoMarkers => SpreadsheetChartType.XYScatterLinesNoMarkers,
      XlChartType.xlXYScatterLines => SpreadsheetChartType.XYScatterLines,
      XlChartType.xlRadar => SpreadsheetChartType.Radar,
      XlChartType.xlRadarMarkers => SpreadsheetChartType.RadarMarkers,
      XlChartType.xlRadarFilled => SpreadsheetChartType.RadarFilled,
      XlChartType.xlBubble => SpreadsheetChartType.Bubble,
      XlChartType.xlStockHLC => SpreadsheetChartType.StockHLC,
      XlChartType.xlStockOHLC => SpreadsheetChartType.StockOHLC,
      XlChartType.xlStockVHLC => SpreadsheetChartType.StockVHLC,
      XlChartType.xlStockVOHLC => SpreadsheetChartType.StockVOHLC,
      _ => SpreadsheetChartType.ColumnClustered
    };
  }
}
