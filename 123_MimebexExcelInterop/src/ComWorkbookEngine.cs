using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using Mimebex.Excel.Core;
using Mimebex.Excel.Interop.Services;
using Mimebex.Excel.Operations;
using Mimebex.Excel.WorkbookEngine;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace Mimebex.Excel.Interop;

/// <summary>Drives a workbook through the Excel COM object model.</summary>
public sealed partial class ComWorkbookEngine : IWorkbookEngine, IEngineCells, IEngineFormats, IEngineStructure,
    IEngineSheets, IEngineTables, IEngineNames, IEngineNotes, IEngineCharts, IEngineCalculation, IEngineSelection,
    IEngineSearch, IEngineEvaluation, IEngineImages, IEnginePivots, IEngineVisibility, IEngineConditionalFormats,
    IEngineValidation, IEnginePageSetup
{
    /// <summary>The sheet-qualified range a chart's reference names (<c>Data!$B$2:$B$13</c>).</summary>
    private Range Reference(string reference)
    {
        (string? sheet, string local) = SheetQualifiedReference.Split(reference);
        // A bare reference has no sheet to resolve against, so it is rejected rather than guessed.
        if (sheet is null)
        {
            throw new ArgumentException(
                $"'{reference}' doesn't name its sheet: a chart's references are sheet-qualified (Data!B2:B13).",
                nameof(reference));
        }

        return Range(Sheet(sheet), local);
    }

    /// <summary>Points a chart at its data, its series taken from rows, from columns, or as Excel decides.</summary>
    private static void SetSource(Chart chart, Range data, EngineSeriesBy seriesBy) =>
        chart.SetSourceData(data, seriesBy == EngineSeriesBy.Auto ? Type.Missing : seriesBy == EngineSeriesBy.Columns ? XlRowCol.xlColumns : XlRowCol.xlRows);

    /// <summary>Where a chart's rectangle lies on the sheet, in points from its corner.</summary>
    private (double Left, double Top, double Width, double Height) Bounds(Worksheet ws, string position)
    {
        Range region = Range(ws, position);
        return Target(() =>
        {
            // The last cell's far edges set the size. For example, a region whose Left is 48 and
            // whose last cell has Left 96 and Width 48 gives a width of 96.
            Range merged = (Range)region.Cells[region.Rows.Count, region.Columns.Count];
            double left = (double)region.Left;
            double top = (double)region.Top;
            return (left, top, (double)merged.Left + (double)merged.Width - left, (double)merged.Top + (double)merged.Height - top);
        }, $"placing a chart over {position}");
    }

    /// <summary>Describes one chart object on a sheet.</summary>
    private static EngineChart ReadChart(ChartObject co, Worksheet ws)
    {
        Chart chart = co.Chart;
        EngineChartType? type = ChartType(chart);
        // Only a combination chart takes each series' own type. Otherwise every series reports the
        // chart's type.
        bool combination = chart.ChartType == (XlChartType)Combination;

        List<EngineChartSeries> series = [];
        SeriesCollection collection = chart.SeriesCollection();
        // Excel's series collection is 1-based, so the loop runs from 1 through Count.
        for (int i = 1; i <= collection.Count; i++)
        {
            Series s = collection.Item(i);
            string? formula = null;
            try
            {
                formula = s.Formula;
            }
            catch (COMException)
            {
                // A series whose formula can't be read keeps its name, type and axis; its references stay unknown.
            }

            (string? name, string? references) = ChartSeriesFormula.Parse(formula);
            series.Add(new EngineChartSeries(
                s.Name,
                combination ? ExcelChartTypes.Of((int)s.ChartType) : type,
                s.AxisGroup == XlAxisGroup.xlSecondary ? EngineAxisGroup.Secondary : EngineAxisGroup.Primary,
                Qualified(references),
                Qualified(name),
                Qualified(ChartSeriesFormula.BubbleSizes(formula))));
        }

        // The title and legend are read only when the chart has them. Otherwise they report null.
        return new EngineChart(co.Name, ws.Name, type, Covered(co), chart.HasTitle ? chart.ChartTitle.Text : null,
            chart.HasLegend ? LegendPosition(chart.Legend.Position) : null, series);
    }

    /// <summary>
    ///   The chart's type; for a combination chart its first series' type, or <see langword="null"/> when it has
    ///   no series.
    /// </summary>
    private static EngineChartType? ChartType(Chart chart)
    {
        int type = (int)chart.ChartType;
        if (type != Combination)
        {
            return ExcelChartTypes.Of(type);
        }

        SeriesCollection collection = chart.SeriesCollection();
        // A combination chart with no series has no type to report.
        return collection.Count == 0 ? null : ExcelChartTypes.Of((int)collection.Item(1).ChartType);
    }

    /// <summary>The range a chart's rectangle covers — what <see cref="ReadChart"/>'s position is built from.</summary>
    /// <remarks>
    ///   Excel's <c>BottomRightCell</c> names the cell just past the chart when its right or bottom edge lies on a
    ///   cell boundary. Such a column or row is not covered, so it is left out — unless it is also the first one.
    /// </remarks>
    private static string Covered(ChartObject co)
    {
        Range topLeft = co.TopLeftCell;
        Range bottomRight = co.BottomRightCell;
        double rightEdge = co.Left + co.Width;

        int left = topLeft.Column;
        int right = bottomRight.Column;
        // A BottomRightCell whose left edge is within half a point of the chart's right edge
        // starts just past the chart. For example, Left 48 plus Width 96 gives 144, so a column
        // starting at 144 is dropped. "right > left" keeps at least one column.
        if (right > left && Math.Abs((double)bottomRight.Left - rightEdge) < 0.5)
        {
            right--;
        }

        int bottom = bottomRight.Row;
        // This is the same rule for rows: a bottom row starting where the chart ends is dropped,
        // but never the top row itself.
        if (bottom > topLeft.Row && Math.Abs((double)bottomRight.Top - (double)(co.Top + co.Height)) < 0.5)
        {
            bottom--;
        }

        return new CellRange(new(left, topLeft.Row), new(right, bottom)).ToA1();
    }

    /// <summary>Writes a sheet-qualified reference in its standard form; a bare one stays as it is.</summary>
    private static string? Qualified(string? reference)
    {
        if (reference is null)
        {
            return null;
        }
        (string? sheet, string local) = SheetQualifiedReference.Split(reference);
        // Only sheet-qualified references are rewritten. A bare one passes through unchanged.
        return sheet is null ? reference : SheetQualifiedReference.Format(sheet, local);
    }

    /// <summary>Whether an axis plots its values on a logarithmic scale rather than a linear one.</summary>
    private static bool Logarithmic(Axis axis)
    {
        try
        {
            return axis.ScaleType == XlScaleType.xlScaleLogarithmic;
        }
        catch (COMException)
        {
            // An axis whose scale type can't be read counts as linear.
            return false;
        }
    }

    /// <summary>One of a chart's axes, or <see langword="null"/> when it has none.</summary>
    private static Axis? Axis(Chart chart, EngineAxisType type, EngineAxisGroup group)
    {
        XlAxisType axisType = type == EngineAxisType.Value ? XlAxisType.xlValue : XlAxisType.xlCategory;
        XlAxisGroup axisGroup = group == EngineAxisGroup.Secondary ? XlAxisGroup.xlSecondary : XlAxisGroup.xlPrimary;
        // The axis is fetched only after HasAxis confirms it exists. An absent axis gives null.
        return chart.HasAxis[axisType, axisGroup] ? chart.Axes(axisType, axisGroup) : null;
    }

    /// <summary>The engine's name for one of Excel's where-a-legend-goes choices.</summary>
    private static EngineLegendPosition LegendPosition(XlLegendPosition position) => position switch
    {
        XlLegendPosition.xlLegendPositionTop => EngineLegendPosition.Top,
        XlLegendPosition.xlLegendPositionBottom => EngineLegendPosition.Bottom,
        XlLegendPosition.xlLegendPositionLeft => EngineLegendPosition.Left,
        XlLegendPosition.xlLegendPositionRight => EngineLegendPosition.Right,
        XlLegendPosition.xlLegendPositionCorner => EngineLegendPosition.Corner,
        _ => EngineLegendPosition.Custom,
    };

    /// <summary>Excel's name for one where-a-legend-goes choice.</summary>
    private static XlLegendPosition LegendPosition(EngineLegendPosition position) => position switch
    {
        EngineLegendPosition.Top => XlLegendPosition.xlLegendPositionTop,
        EngineLegendPosition.Bottom => XlLegendPosition.xlLegendPositionBottom,
        EngineLegendPosition.Left => XlLegendPosition.xlLegendPositionLeft,
        EngineLegendPosition.Right => XlLegendPosition.xlLegendPositionRight,
        EngineLegendPosition.Corner => XlLegendPosition.xlLegendPositionCorner,
        _ => throw new ArgumentException($"A legend can't be put at {position}.", nameof(position)),
    };

    /// <summary>Binds the engine to a workbook open in the running Excel.</summary>
    /// <param name="accessor">Reaches the running Excel application.</param>
    /// <param name="workbook">The workbook to drive, or <see langword="null"/> to let Excel's targeting pick it.</param>
    /// <param name="images">Reads images off the clipboard, when available.</param>
    public ComWorkbookEngine(IExcelApplicationAccessor accessor, string? workbook = null, IClipboardImageReader? images = null)
    {
        _accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
        _images = images;
        // A null workbook leaves the choice to ExcelTargets.RequireWorkbook. Failures surface
        // through Target.
        _workbook = Target(() => ExcelTargets.RequireWorkbook(App, workbook), null);
        // The name is captured once here. A later rename or save-as is not reflected in it.
        Name = Target(() => _workbook.Name, null);
    }

    /// <summary>The workbook's name.</summary>
    public string Name { get; }

    /// <summary>The workbook's full path, or empty when it was never saved.</summary>
    public string Path => Target(() => string.IsNullOrEmpty(_workbook.Path) ? "" : _workbook.FullName, null);

    /// <summary>Whether the workbook has no unsaved changes.</summary>
    public bool Saved => Target(() => _workbook.Saved, null);

    /// <summary>Whether the workbook is open read-only.</summary>
    public bool ReadOnly => Target(() => _workbook.ReadOnly, null);

    /// <summary>Whether the workbook is Excel's active one.</summary>
    public bool IsActive => Target(() => ReferenceEquals(_workbook, App.ActiveWorkbook), null);

    /// <summary>Reads a block's values.</summary>
    public object[,] GetValues(string sheet, string address)
    {
        Range range = Range(sheet, address);
        return Target(() => Grid(range.Value2, Normalize), $"reading {sheet}!{address}");
    }

    /// <summary>Reads a block's formulas; a cell with no formula reports its value instead.</summary>
    /// <remarks>
    ///   <c>Formula2</c> is read late-bound. A cell whose formula text doesn't begin with <c>=</c> holds a
    ///   constant, and its value's text is reported.
    /// </remarks>
    public string[,] GetFormulas(string sheet, string address)
    {
        Range range = Range(sheet, address);
        return Target(() =>
        {
            // Values and formulas are read inside one Target call, so both grids describe the same
            // block.
            object[,] values = Grid(range.Value2, Normalize);
            string[,] formulas = Grid(Late(() => range.GetType().InvokeMember("Formula2", BindingFlags.GetProperty, null, range, null)),
                f => f as string ?? "");
            for (int row = 0; row < formulas.GetLength(0); row++)
            {
                for (int col = 0; col < formulas.GetLength(1); col++)
                {
                    // No leading "=" means no formula: the cell's value is what it holds.
                    if (!formulas[row, col].StartsWith('='))
                    {
                        // The value grid supplies the text of constants, since a constant's
                        // Formula2 text is not used.
                        formulas[row, col] = Text(values[row, col]);
                    }
                }
            }
            return formulas;
        }, $"reading {sheet}!{address}");
    }

    /// <summary>Reads each cell's number format code; a cell with none reports <c>General</c>.</summary>
    public string[,] GetNumberFormats(string sheet, string address)
    {
        return ReadNumberFormats(sheet, address, static block => block.NumberFormat);
    }

    /// <summary>Reads each cell's number format code in the user's locale.</summary>
    public string[,] GetNumberFormatsLocal(string sheet, string address)
    {
        return ReadNumberFormats(sheet, address, static block => block.NumberFormatLocal);
    }

    /// <summary>
    ///   Reads one number-format property over every cell of a block, column by column: Excel broadcasts a
    ///   column whose cells all carry one code as that string, so a uniform column is read once rather than
    ///   once a cell.
    /// </summary>
    /// <param name="format">The property to read each column's codes out of.</param>
    private string[,] ReadNumberFormats(string sheet, string address, Func<Range, object> format)
    {
        Range range = Range(sheet, address);
        return Target(() =>
        {
            int rows = range.Rows.Count;
            int columns = range.Columns.Count;
            // The whole block is read once first. Only when that gives no single string do columns
            // and then cells get read.
            if (format(range) is string uniform)
            {
                return Fill(rows, columns, uniform);
            }

            var formats = new string[rows, columns];
            for (int column = 0; column < columns; column++)
            {
                // Columns and Cells are 1-based, while the result array is 0-based.
                Range c = range.Columns[column + 1];
                // A non-string result means the column mixes codes, so each of its cells is read
                // on its own.
                string? uniformAcross = format(c) as string;
                for (int row = 0; row < rows; row++)
                {
                    // A cell that yields no string reports "General".
                    formats[row, column] = uniformAcross ?? (format(c.Cells[row + 1, 1]) as string ?? "General");
                }
            }

            return formats;
        }, $"reading {sheet}!{address}");
    }

    /// <summary>
    ///   Writes values to a block that starts at the address's top-left cell and is as large as the values. An
    ///   empty array writes nothing.
    /// </summary>
    public void SetValues(string sheet, string address, object[,] values)
    {
        Worksheet ws = Sheet(sheet);
        int rows = values.GetLength(0);
        int columns = values.GetLength(1);
        // The empty check comes before Resize, so a zero-sized array never reaches Excel.
        if (rows == 0 || columns == 0)
        {
            return;
        }
        // Only the address's top-left cell matters. For example, B2:D9 with 2×3 values writes
        // B2:D3.
        Range block = Range(ws, address).Cells[1, 1].Resize[rows, columns];

        Change(() => SetFormula2(block, Typed(values)), $"writing {sheet}!{address}");
    }

    /// <summary>Enters an array formula over a block.</summary>
    /// <remarks>
    ///   <c>FormulaArray</c> takes a formula of at most 255 characters, leading <c>=</c> included. A longer
    ///   formula is written through <c>Formula2</c> into the block's top-left cell.
    /// </remarks>
    public void SetArrayFormula(string sheet, string address, string formula)
    {
        Range range = Range(sheet, address);
        // The prefix is added before sending, so "+ 1" counts it: a 254-character formula becomes
        // 255 with its "=" and still goes through FormulaArray, while a 255-character one is
        // written only into the top-left cell.
        if (formula.Length + 1 <= 255)
        {
            Change(() => range.FormulaArray = "=" + formula, $"entering an array formula over {sheet}!{address}");
            return;
        }

        Change(() => SetFormula2((Range)range.Cells[1, 1], new object[,] { { "=" + formula } }),
            $"entering an array formula in {sheet}!{address}");
    }

    /// <summary>Sets the number format of every cell of a block.</summary>
    public void SetNumberFormat(string sheet, string address, string format)
    {
        Range range = Range(sheet, address);
        Change(() => range.NumberFormat = format, $"setting number format '{format}' on {sheet}!{address}");
    }
}
