/*
 * Runs Excel recalculation, reads and changes calculation settings, and lists, makes, edits and
 * deletes charts with their titles, legends, axes and series, all through Excel's COM object
 * model. Most methods resolve their sheet, range, chart, axis or series before the edit, so a
 * missing target fails before anything is changed. Reads then run inside Target and writes inside
 * Change, with a description of the action and, for some, the likely reasons Excel would refuse.
 * Charts are found by case-insensitive name among the sheet's ChartObjects, and series by a
 * zero-based index mapped to Excel's one-based Item. Where a chart type can't plot its series,
 * ExcelChartTypes.SeriesProblem decides, and the method either refuses before editing or undoes
 * its edit.
 */
using Microsoft.Office.Interop.Excel;
using Mimebex.Excel.Core;
using Mimebex.Excel.WorkbookEngine;
using CoreAxis = Mimebex.Excel.WorkbookEngine.EngineChartAxis;
using CoreChart = Mimebex.Excel.WorkbookEngine.EngineChart;
using CoreChartType = Mimebex.Excel.WorkbookEngine.EngineChartType;
using CoreLegendPosition = Mimebex.Excel.WorkbookEngine.EngineLegendPosition;
using CoreSeriesBy = Mimebex.Excel.WorkbookEngine.EngineSeriesBy;

namespace Mimebex.Excel.Interop;

using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// Calculation and charts, over Excel's object model.
///
/// A chart lives on its host sheet as a <see cref="Excel.ChartObject"/>;
/// its bounds are that object's. Everything goes through <see
/// cref="Change"/> and <see cref="Target{T}"/>, so a refused edit is an
/// action's problem and a missing chart stays an engine's own
/// "there is no chart 'Y' on 'X'".
/// </summary>
public sealed partial class ComWorkbookEngine : IWorkbookEngine, IEngineCells, IEngineFormats, IEngineStructure, IEngineSheets,
    IEngineTables, IEngineNames, IEngineNotes, IEngineCharts, IEngineCalculation, IEngineSelection, IEngineSearch,
    IEngineEvaluation, IEngineImages, IEnginePivots, IEngineVisibility, IEngineConditionalFormats, IEngineValidation,
    IEnginePageSetup
{
    private const int Combination = -4111;
    private const int None = -4142;
    private const int XlNone = -4142;
    private const int XlAutomatic = -4105;
    private const string Moving = "it would move part of a table, a merged cell or an array formula, or push cells off the sheet; or the sheet is protected";

    private readonly Services.IExcelApplicationAccessor _accessor;
    private readonly Excel.Workbook _workbook;
    private readonly IClipboardImageReader _images;

    /// <summary>
    /// Any type other than Full and FullRebuild, including a value outside the enum, falls through
    /// to an ordinary application-wide Calculate.
    /// </summary>
    public void Calculate(EngineCalculationType type)
    {
        var app = App;
        Change(() =>
        {
            switch (type)
            {
                case EngineCalculationType.Full:
                    app.CalculateFull();
                    break;
                case EngineCalculationType.FullRebuild:
                    app.CalculateFullRebuild();
                    break;
                default:
                    app.Calculate();
                    break;
            }
        }, $"calculating ({type})");
    }

    /// <summary>
    /// With markAllDirty, the used range is flagged dirty first, so the following Calculate also
    /// recomputes cells Excel would otherwise treat as up to date.
    /// </summary>
    public void CalculateSheet(string sheet, bool markAllDirty)
    {
        var ws = Sheet(sheet);
        Change(() =>
        {
            if (markAllDirty)
                ws.UsedRange.Dirty();
            ws.Calculate();
        }, $"calculating sheet '{sheet}'");
    }

    public void CalculateRange(string sheet, string address)
    {
        Excel.Range range = Range(sheet, address);
        Change(() => range.Calculate(), $"calculating {sheet}!{address}");
    }

    public EngineCalculationSettings GetCalculationSettings()
    {
        var app = App;
        return Target(() =>
        {
            // Semiautomatic is reported as AutomaticExceptTables, and any value other than manual
            // or semiautomatic reads as Automatic.
            var mode = app.Calculation switch
            {
                XlCalculation.xlCalculationManual => EngineCalculationMode.Manual,
                XlCalculation.xlCalculationSemiautomatic => EngineCalculationMode.AutomaticExceptTables,
                _ => EngineCalculationMode.Automatic,
            };
            return new EngineCalculationSettings(mode, app.Iteration, app.MaxIterations, app.MaxChange);
        }, "reading the calculation settings");
    }

    /// <summary>
    /// Each null argument leaves its Excel setting untouched, and only the given ones are written.
    /// For example, (null, true, 200, null) turns on iteration with a cap of 200 and keeps the mode
    /// and maximum change.
    /// </summary>
    public void SetCalculationSettings(EngineCalculationMode? mode, bool? iterate, int? maxIterations, double? maxChange)
    {
        var app = App;
        Change(() =>
        {
            // This is the reverse of the mapping in GetCalculationSettings, so a mode read there
            // and written back here is unchanged. An unknown mode is written as automatic.
            if (mode is { } newMode)
                app.Calculation = newMode switch
                {
                    EngineCalculationMode.AutomaticExceptTables => XlCalculation.xlCalculationSemiautomatic,
                    EngineCalculationMode.Manual => XlCalculation.xlCalculationManual,
                    _ => XlCalculation.xlCalculationAutomatic,
                };
            if (iterate is { } newIterate)
                app.Iteration = newIterate;
            if (maxIterations is { } newMaxIterations)
                app.MaxIterations = newMaxIterations;
            if (maxChange is { } newMaxChange)
                app.MaxChange = newMaxChange;
        }, "changing the calculation settings", "a number of iterations outside 1 to 32767, or a negative change");
    }

    public int GetCalculationEngineVersion()
    {
        var app = App;
        return Target(() => app.CalculationVersion, "reading the calculation engine's version");
    }

    public EngineCalculationState GetCalculationState()
    {
        var app = App;
        // Only Calculating and Pending are told apart; every other Excel state reads as Done.
        return Target(() => app.CalculationState switch
        {
            XlCalculationState.xlCalculating => EngineCalculationState.Calculating,
            XlCalculationState.xlPending => EngineCalculationState.Pending,
            _ => EngineCalculationState.Done,
        }, "reading the calculation state");
    }

    /// <summary>
    /// Builds one engine chart per ChartObject, in the order ChartObjects lists them, through
    /// ReadChart. A sheet without charts gives an empty list.
    /// </summary>
    public IReadOnlyList<CoreChart> GetCharts(string sheet)
    {
        var ws = Sheet(sheet);
        return Target(
            () => ChartObjects(ws).Select(co => ReadChart(co, ws)).ToList(),
            $"listing the charts on {sheet}");
    }

    public CoreChart AddChart(string sheet, CoreChartType type, string source, CoreSeriesBy seriesBy, string? position)
    {
        var ws = Sheet(sheet);
        // The source and the bounds are worked out before Change, so a bad source or position
        // fails before any chart object is created.
        var data = Reference(source);
        var (left, top, width, height) = Bounds(ws, position);
        // The chart object's name, which Excel labels itself, but which the
        // engine reads back so a caller needn't guess the label.
        string? added = null;
        Change(() =>
        {
            // The ChartObject is created empty at the computed bounds and is only typed and fed
            // inside the try. Any failure from here on can therefore delete it.
            Excel.ChartObject made = ws.ChartObjects().Add(left, top, width, height);
            Excel.Chart chart = made.Chart;
            try
            {
                chart.ChartType = ChartTypeXl.ToXl(type);
                SetSource(chart, data, seriesBy);

                // The seam's one refusal: a type whose requirement the part contradicts is declined
                // here, naming the count.
                int count = ((Excel.SeriesCollection)chart.SeriesCollection()).Count;
                // The count is taken after SetSource, so the check sees the series Excel actually
                // built from the data and seriesBy, not a count guessed from the range.
                if (ExcelChartTypes.SeriesProblem(type, count) is { } problem)
                    throw new InvalidOperationException($"Can't make the chart: {problem}.");

                // Only types with a style of their own get one; the others keep the style Excel
                // gave the new chart.
                if (ExcelChartTypes.Style(type) is { } style)
                    chart.ChartStyle = style;

                chart.HasTitle = true;
                // A legend appears for two or more series, or for one series when the type wants
                // it. For example, count 1 on a type where LegendForOneSeries is false gives no
                // legend, while count 2 always gives one, placed at the bottom.
                chart.HasLegend = count > 1 || ExcelChartTypes.LegendForOneSeries(type);
                if (chart.HasLegend)
                    chart.Legend.Position = XlLegendPosition.xlLegendPositionBottom;
            }
            catch
            {
                // A chart the part refuses (or a value Excel won't take) is rolled back, so no
                // half-made chart is left behind the caller's back. Rethrowing after the delete
                // keeps the original exception for the caller.
                made.Delete();
                throw;
            }
            // The name is read through the chart's Parent, the ChartObject that holds it, once
            // every setting above has been taken.
            added = ((Excel.ChartObject)chart.Parent).Name;
        }, $"making a {type} chart of {source}", "the type can't plot this data");
        // The chart is looked up again by that name and read in its own Target. The caller gets it
        // as Excel now holds it, including the name Excel assigned.
        return Target(() => ReadChart((Excel.ChartObject)ws.ChartObjects().Item(added!), ws), null);
    }

    /// <summary>
    /// A data change that the chart's type can't plot gets the previous
    /// series restored and is reported as an exception.
    /// </summary>
    public void SetChartData(string sheet, string chart, string source, CoreSeriesBy seriesBy)
    {
        var co = Chart(Sheet(sheet), chart);
        var data = Reference(source);
        // A problem found inside Change is only recorded there. It is thrown after Change returns,
        // once the rollback has already been made inside the edit.
        string? problem = null;
        Change(() =>
        {
            Excel.SeriesCollection collection = (Excel.SeriesCollection)((Excel.Chart)co.Chart).SeriesCollection();
            // Only each series' Formula string is saved, walking Excel's one-based items 1 to
            // Count. These formulas are all that the rollback below replays.
            var before = Enumerable.Range(1, collection.Count)
                .Select(i => ((Excel.Series)collection.Item(i)).Formula).ToList();
            SetSource(co.Chart, data, seriesBy);
            // Count is read after SetSource, so it is the new series count. When ChartType yields
            // null, no check is made and the new data stays.
            if (ChartType(co.Chart) is { } type && ExcelChartTypes.SeriesProblem(type, collection.Count) is { } found)
            {
                // The loop below deletes item 1 repeatedly, because the remaining series move up
                // after each delete, until the collection is empty.
                problem = found;
                // Roll the series themselves back.
                while (collection.Count > 0)
                    ((Excel.Series)collection.Item(1)).Delete();
                // The saved formulas are re-added in their saved order, so the restored series
                // keep their former plot order.
                foreach (var formula in before)
                    collection.NewSeries().Formula = formula;
            }
        }, $"setting the data of chart '{chart}' to {source}");
        if (problem is not null)
            throw new InvalidOperationException($"Can't set the data of chart '{chart}': {problem}.");
    }

    public void SetChart(string sheet, string chart, string? name, CoreChartType? type, string? position)
    {
        var ws = Sheet(sheet);
        var target = Chart(ws, chart);
        // The type is checked against the chart's current series count before any edit. A type
        // that can't plot them is refused with nothing changed.
        if (type is { } chartType
            && ExcelChartTypes.SeriesProblem(chartType, Target(() => ((Excel.SeriesCollection)target.Chart.SeriesCollection()).Count,
                null)) is { } problem)
            throw new InvalidOperationException($"Can't change chart '{chart}' to {chartType}: {problem}.");
        // Bounds is computed only when a position is given. Otherwise the default tuple is never
        // read, because the writes below sit under the same position check.
        var bounds = position != null ? Bounds(ws, position) : default;
        Change(() =>
        {
            if (name is not null)
                target.Name = name;
            if (type is { } newType)
                ((Excel.Chart)target.Chart).ChartType = ChartTypeXl.ToXl(newType);
            if (position is not null)
            {
                // The four values come from the Bounds tuple in the order left, top, width,
                // height.
                target.Left = bounds.Item1;
                target.Top = bounds.Item2;
                target.Width = bounds.Item3;
                target.Height = bounds.Item4;
            }
        }, $"changing chart '{chart}'", "the type can't plot this chart's data");
    }

    public void SetChartTitle(string sheet, string chart, bool? visible, string? text)
    {
        var target = Chart(Sheet(sheet), chart).Chart;
        Change(() =>
        {
            if (visible != null)
                ((Excel.Chart)target).HasTitle = (bool)visible;
            // Text is applied after visible and switches the title on first. For example, (false,
            // "Sales") ends with a shown title reading Sales.
            if (text != null)
            {
                ((Excel.Chart)target).HasTitle = true;
                ((Excel.Chart)target).ChartTitle.Text = text;
            }
        }, $"changing the title of chart '{chart}'");
    }

    public void SetChartLegend(string sheet, string chart, bool? visible, CoreLegendPosition? position)
    {
        var target = Chart(Sheet(sheet), chart).Chart;
        Change(() =>
        {
            if (visible != null)
                ((Excel.Chart)target).HasLegend = (bool)visible;
            // A position is applied after visible and forces the legend on. For example, (false,
            // Right) ends with a legend shown on the right.
            if (position is { } where)
            {
                ((Excel.Chart)target).HasLegend = true;
                ((Excel.Chart)target).Legend.Position = LegendPosition(where);
            }
        }, $"changing the legend of chart '{chart}'");
    }

    public CoreAxis? GetChartAxis(string sheet, string chart, EngineAxisType type, EngineAxisGroup group)
    {
        var target = Chart(Sheet(sheet), chart).Chart;
        return Target<CoreAxis?>(() =>
        {
            // A chart without an axis of this type and group yields null rather than an error.
            var axis = Axis(target, type, group);
            if (axis is null)
                return null;
            // A category axis has a scale of its own only on an XY chart.
            bool scaled = type == EngineAxisType.Value
                          || (ChartType(target) is { } chartType && ExcelChartTypes.IsXY(chartType));
            // Logarithmic is only read for a scaled axis. A category axis on a chart that isn't XY
            // always reports a linear scale.
            bool logarithmic = scaled && Logarithmic(axis);
            string? title = axis.HasTitle ? axis.AxisTitle.Text : null;
            // Each bound and unit is null when the axis is unscaled or Excel sets it
            // automatically. For example, a value axis with a fixed minimum of 0 and an automatic
            // maximum gives minimum 0 and maximum null.
            double? minimum = !scaled || axis.MinimumScaleIsAuto ? null : axis.MinimumScale;
            double? maximum = !scaled || axis.MaximumScaleIsAuto ? null : axis.MaximumScale;
            double? majorUnit = !scaled || axis.MajorUnitIsAuto ? null : axis.MajorUnit;
            double? minorUnit = !scaled || axis.MinorUnitIsAuto ? null : axis.MinorUnit;
            // A linear or unscaled axis reports 10 without reading LogBase from Excel.
            double logBase = logarithmic ? axis.LogBase : 10d;
            // A null number format from Excel is reported as General.
            string numberFormat = axis.TickLabels.NumberFormat ?? "General";
            // Only maximum and minimum crossings are told apart; any other Crosses value reads as
            // Automatic.
            var position = axis.Crosses switch
            {
                XlAxisCrosses.xlAxisCrossesMaximum => EngineAxisPosition.Maximum,
                XlAxisCrosses.xlAxisCrossesMinimum => EngineAxisPosition.Minimum,
                _ => EngineAxisPosition.Automatic,
            };
            // Any position other than None, Low or High reads as NextToAxis.
            var tickLabels = axis.TickLabelPosition switch
            {
                XlTickLabelPosition.xlTickLabelPositionNone => EngineTickLabelPosition.None,
                XlTickLabelPosition.xlTickLabelPositionLow => EngineTickLabelPosition.Low,
                XlTickLabelPosition.xlTickLabelPositionHigh => EngineTickLabelPosition.High,
                _ => EngineTickLabelPosition.NextToAxis,
            };
            return new CoreAxis(title, minimum, maximum, majorUnit, minorUnit, logarithmic, logBase, numberFormat,
                position, axis.ReversePlotOrder, axis.HasMajorGridlines, tickLabels);
        }, $"reading an axis of chart '{chart}'");
    }

    /// <summary>
    /// A bad bound, unit or base fails its action on its own, as everywhere.
    /// </summary>
    public void SetChartAxis(string sheet, string chart, EngineAxisType type, EngineAxisGroup group, EngineAxisChange change)
    {
        var target = Chart(Sheet(sheet), chart).Chart;
        // The axis is found before Change. A missing one fails with, for example, "Chart 'Sales'
        // has no Secondary Value axis."
        var axis = Target(() => Axis(target, type, group), null)
                   ?? throw new InvalidOperationException($"Chart '{chart}' has no {group} {type} axis.");
        Change(() =>
        {
            // TitleVisible is applied before Title, so a given Title leaves the title shown even
            // when TitleVisible is false.
            if (change.TitleVisible is { } titleVisible)
                axis.HasTitle = titleVisible;
            if (change.Title is not null)
            {
                axis.HasTitle = true;
                axis.AxisTitle.Text = change.Title;
            }
            // The scale type is written only when it differs from the current one, and it is
            // written before LogBase and the bounds, so those are set against the new scale.
            if (change.Logarithmic is { } logarithmic && Logarithmic(axis) != logarithmic)
                axis.ScaleType = logarithmic ? XlScaleType.xlScaleLogarithmic : XlScaleType.xlScaleLinear;
            if (change.LogBase is { } base_)
                axis.LogBase = base_;
            if (change.Minimum is { } minimum)
                axis.MinimumScale = minimum;
            if (change.Maximum is { } maximum)
                axis.MaximumScale = maximum;
            if (change.MajorUnit is { } majorUnit)
                axis.MajorUnit = majorUnit;
            if (change.MinorUnit is { } minorUnit)
                axis.MinorUnit = minorUnit;
            if (change.NumberFormat is not null)
                axis.TickLabels.NumberFormat = change.NumberFormat;
            // Any position other than Minimum or Maximum is written as automatic crossing.
            if (change.Position is { } position)
                axis.Crosses = position switch
                {
                    EngineAxisPosition.Minimum => XlAxisCrosses.xlAxisCrossesMinimum,
                    EngineAxisPosition.Maximum => XlAxisCrosses.xlAxisCrossesMaximum,
                    _ => XlAxisCrosses.xlAxisCrossesAutomatic,
                };
            if (change.Reversed is { } reversed)
                axis.ReversePlotOrder = reversed;
            if (change.MajorGridlines is { } gridlines)
                axis.HasMajorGridlines = gridlines;
            // Any label position other than High, Low or None is written as next to the axis.
            if (change.TickLabels is { } tickLabels)
                axis.TickLabelPosition = tickLabels switch
                {
                    EngineTickLabelPosition.High => XlTickLabelPosition.xlTickLabelPositionHigh,
                    EngineTickLabelPosition.Low => XlTickLabelPosition.xlTickLabelPositionLow,
                    EngineTickLabelPosition.None => XlTickLabelPosition.xlTickLabelPositionNone,
                    _ => XlTickLabelPosition.xlTickLabelPositionNextToAxis,
                };
        }, $"changing the {type} axis of chart '{chart}'", "a bound, a unit or a log base Excel can't take, or a number format it doesn't know");
    }

    public void AddChartSeries(string sheet, string chart, int index, string? name)
    {
        var target = Chart(Sheet(sheet), chart).Chart;
        Change(() =>
        {
            Excel.SeriesCollection collection = (Excel.SeriesCollection)((Excel.Chart)target).SeriesCollection();
            // For example, with 3 series before the call, NewSeries makes the count 4. An index of
            // 1 passes 1 < 3 and sets PlotOrder 2, so the new series plots second. An index of 3
            // or -1 leaves it last.
            Excel.Series series = collection.NewSeries();
            if (name is not null)
                series.Name = name;
            // NewSeries appends; an index before the end then moves it there.
            if (index >= 0 && index < collection.Count - 1)
                series.PlotOrder = index + 1;
        }, $"adding a series to chart '{chart}'");
    }

    public void SetChartSeries(string sheet, string chart, int index, EngineSeriesChange change)
    {
        var target = Chart(Sheet(sheet), chart).Chart;
        // The series and every given range are resolved before Change, so a bad index or range
        // fails before any property is written.
        Excel.Series series = Series(target, chart, index);
        var values = change.Values == null ? null : Reference(change.Values);
        var categories = change.Categories == null ? null : Reference(change.Categories);
        var sizes = change.BubbleSizes == null ? null : Reference(change.BubbleSizes);
        Change(() =>
        {
            if (change.Name is not null)
                series.Name = change.Name;
            if (values is not null)
                series.Values = values;
            if (categories is not null)
                series.XValues = categories;
            // Bubble sizes are written only when the chart's type is a bubble type. On other
            // charts they are skipped without an error.
            if (sizes is not null && ChartType(target) is { } chartType && ExcelChartTypes.IsBubble(chartType))
                series.BubbleSizes = sizes;
            if (change.Type is { } seriesType)
                series.ChartType = ChartTypeXl.ToXl(seriesType);
            // Secondary maps to Excel's secondary group, and any other group maps to the primary
            // group.
            if (change.AxisGroup is { } axisGroup)
                series.AxisGroup = axisGroup == EngineAxisGroup.Secondary ? XlAxisGroup.xlSecondary : XlAxisGroup.xlPrimary;
        }, $"changing series {index} of chart '{chart}'", "a type this chart can't combine with its others, or a range Excel can't plot");
    }

    public void DeleteChartSeries(string sheet, string chart, int index)
    {
        var target = Chart(Sheet(sheet), chart).Chart;
        // The index is checked before Change, so an out-of-range index gives the series-count
        // message and nothing is deleted.
        Excel.Series series = Series(target, chart, index);
        Change(() => series.Delete(), $"deleting series {index} of chart '{chart}'");
    }

    public void DeleteChart(string sheet, string chart)
    {
        var target = Chart(Sheet(sheet), chart);
        // Deleting the ChartObject removes the chart together with its frame on the sheet.
        Change(() => target.Delete(), $"deleting chart '{chart}'");
    }

    /// <summary>
    /// Every chart on a sheet, in the order Excel lists them.
    /// </summary>
    private static List<Excel.ChartObject> ChartObjects(Excel.Worksheet ws)
    {
        // Excel's collection is one-based, so items 1 to Count are copied into a list that is
        // itself zero-based.
        Excel.ChartObjects all = ws.ChartObjects();
        var listed = new List<Excel.ChartObject>();
        for (int i = 1; i <= all.Count; i++)
            listed.Add(all.Item(i));
        return listed;
    }

    /// <summary>
    /// a chart's <see cref="Excel.ChartObject"/> by name, or a targeted error.
    /// </summary>
    private static Excel.ChartObject Chart(Excel.Worksheet ws, string chart) =>
        Target(() =>
        {
            var charts = ChartObjects(ws);
            // Matching ignores case, and the first match in Excel's order wins. The error either
            // says the sheet has no charts or lists the names it has.
            return charts.FirstOrDefault(c => string.Equals(c.Name, chart, StringComparison.OrdinalIgnoreCase))
                   ?? throw new EngineTargetNotFoundException(charts.Count == 0
                       ? $"There is no chart '{chart}' on '{ws.Name}': it has none."
                       : $"There is no chart '{chart}' on '{ws.Name}'. Charts: {string.Join(", ", charts.Select(c => c.Name))}.");
        }, null);

    /// <summary>
    /// Series <paramref name="index"/> of a chart; a targeted error out of
    /// range. Zero-based, as every list here.
    /// </summary>
    private static Excel.Series Series(Excel.Chart chart, string name, int index) =>
        Target(() =>
        {
            Excel.SeriesCollection series = (Excel.SeriesCollection)chart.SeriesCollection();
            // Engine index 0 is Excel's Item(1). For example, on a chart with 2 series, index 2
            // throws "Chart 'Sales' has 2 series; there is no series 2."
            if (index < 0 || index >= series.Count)
                throw new ArgumentOutOfRangeException(nameof(index),
                    $"Chart '{name}' has {series.Count} series; there is no series {index}.");
            return series.Item(index + 1);
        }, null);
}
