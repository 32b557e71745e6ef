using System;
using System.Runtime.Versioning;
using Microsoft.Office.Interop.Excel;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop;

/// <summary>
/// The charting surface of a real workbook (<inheritdoc cref="IEngineCharts" />).
/// </summary>
public sealed partial class ComWorkbookEngine {
    EngineChart IEngineCharts.MakeChart (
        string onSheet, EngineRange source, EngineSeriesBy seriesBy, EngineChartType type, EngineChartFrame frame) {
        // Held outside the delegate so the second dispatch can read the finished chart.
        ChartObject added = null;
        Workbook wb = this.app.ActiveWorkbook;
        Worksheet ws = wb.Worksheets[onSheet] as Worksheet;
        Range data = ws.Range[source.Address];
        var left = (double) frame.X;
        var top = (double) frame.Y;
        var width = (double) frame.Width;
        var height = (double) frame.Height;

        Dispatch (delegate {
                      // First the frame on a neutral default, then the data.
                      added = ((ChartObjects) ws.ChartObjects()).Add (left, top, width, height);
                      try {
                          Chart chart = added.Chart;
                          chart.ChartType = XlChartType.xlColumnClustered;
                          SetSource (chart, data, seriesBy);

                          // The seam's one refusal: a type whose requirement the part
                          // contradicts is declined here, naming the count.
                          var count = ((SeriesCollection) chart.SeriesCollection()).Count;
                          var problem = ExcelChartTypes.SeriesProblem (type, count);
                          if (problem != null) {
                              throw new InvalidOperationException (
                                  $"Can't make the chart: {problem}.");
                          }

                          chart.ChartType = type;
                          if (ExcelChartTypes.Style (type) is { } style) {
                              chart.ChartStyle = style;
                          }

                          chart.HasTitle = true;
                          // A single series gets a legend only when the type calls for one.
                          chart.HasLegend =
                              count > 1 || ExcelChartTypes.LegendForOneSeries (type);
                          if (chart.HasLegend) {
                              chart.Legend.Position =
                                  XlLegendPosition.xlLegendPositionBottom;
                          }
                      } catch {
                          // A chart the part refuses (or a value Excel won't take) is rolled back, so no
                          // half-made chart is left behind the caller's back.
                          added.Delete();
                          // Rethrowing after the delete keeps the original exception for the
                          // caller.
                          throw;
                      }
                  });

        // Reached only when the build above did not throw.
        return Dispatch (delegate {
                             return ReadChart (added, ws);
                         });
    }

    /// <summary>
    /// Brings <paramref name="range" /> to <paramref name="points" /> wide, measuring its first
    /// column and correcting the character width in up to five steps.
    /// </summary>
    void FitColumnWidth (Range range, double points) =>
        Dispatch (delegate {
                      var column = (Range) range.Columns[1];
                      // After five attempts the last width stands and no error is raised.
                      for (var attempt = 0; attempt < 5; attempt++) {
                          var current = Number (column.Width) ?? 0;
                          // Within 0.75 points counts as reached.
                          if (Math.Abs (current - points) < 0.75) {
                              return;
                          }

                          var characters = Number (column.ColumnWidth) ?? 0;
                          // Width scales with character width, so the character count is rescaled
                          // by the ratio: 8 characters at 48 points aiming at 72 gives 8 * 72 / 48
                          // = 12. A zero or unreadable column falls back to six points per
                          // character.
                          var next = current > 0 && characters > 0
                              ? characters * points / current
                              : points / 6d;
                          // Every column of the range gets the width measured on the first; Excel
                          // takes column widths from 0 to 255 characters.
                          range.ColumnWidth = Math.Clamp (next, 0, 255);
                      }
                  });
}
