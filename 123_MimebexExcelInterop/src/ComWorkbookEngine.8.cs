using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop;

using Excel = Microsoft.Office.Interop.Excel;

public sealed partial class ComWorkbookEngine : IWorkbookEngine, IEngineCells, IEngineFormats, IEngineStructure, IEngineSheets, IEngineTables, IEngineNames, IEngineNotes, IEngineCharts, IEngineCalculation, IEngineSelection, IEngineSearch, IEngineEvaluation, IEngineImages, IEnginePivots, IEngineVisibility, IEngineConditionalFormats, IEngineValidation, IEnginePageSetup
{
    public EngineValidation GetValidation(string range)
    {
        Excel.Validation validation = Range(range).Validation;

        int kind;
        // Reading Type throws when the range carries no validation rule, so a COMException here
        // means there is no rule and the method answers null.
        try
        {
            kind = validation.Type;
        }
        catch (COMException)
        {
            return null;
        }

        // The numbers are Excel's XlDVType values. Kinds other than whole number, decimal, list
        // and custom are answered as no rule.
        EngineValidationType? type = kind switch
        {
            2 => EngineValidationType.Decimal,
            1 => EngineValidationType.WholeNumber,
            3 => EngineValidationType.List,
            7 => EngineValidationType.Custom,
            _ => null,
        };

        if (type is null)
            return null;

        // Only numeric rules carry a comparison operator. List and custom rules leave Comparison
        // null.
        EngineComparison? comparison = type is EngineValidationType.WholeNumber or EngineValidationType.Decimal
            ? Comparison((int)validation.Operator) : (EngineComparison?)null;

        string formula1 = validation.Formula1;
        // A second bound exists only for Between and NotBetween, so Formula2 is read for those two
        // alone.
        string formula2 = comparison is EngineComparison.Between or EngineComparison.NotBetween ? validation.Formula2 : null;

        return new()
        {
            Type = type.Value,
            Comparison = comparison,

            // A list's literal source is kept as typed; every other formula is
            // answered in its signed form.
            Formula = type == EngineValidationType.List && !formula1.StartsWith('=') ? formula1 : NullIfEmpty(Signed(formula1)),
            Formula2 = formula2 is null ? null : NullIfEmpty(Signed(formula2)),

            AllowBlank = validation.IgnoreBlank,
            InputTitle = NullIfEmpty(validation.InputTitle),
            InputMessage = NullIfEmpty(validation.InputMessage),
            ErrorTitle = NullIfEmpty(validation.ErrorTitle),
            ErrorMessage = NullIfEmpty(validation.ErrorMessage),
        };
    }

    public EngineSeriesStyle GetSeriesStyle(string sheet, int chart, int series)
    {
        Excel.Series target = ChartSeries(sheet, chart, series);
        dynamic format = target.Format;

        EngineMarkerStyle? marker = MarkerTypes.Contains(target.ChartType)
            ? MarkerOf(target.MarkerStyle)
            : null;

        return new()
        {
            LineColor = Hex((int)format.Line.ForeColor.RGB),
            LineWidth = Math.Round((float)format.Line.Weight, 2),
            Marker = marker,
            MarkerSize = marker.HasValue ? target.MarkerSize : null,
            MarkerColor = marker.HasValue && target.MarkerBackgroundColorIndex is not Excel.XlColorIndex.xlColorIndexAutomatic and not Excel.XlColorIndex.xlColorIndexNone
                ? Hex(target.MarkerBackgroundColor)
                : null,
            FillColor = !MarkerTypes.Contains(target.ChartType)
                ? Hex((int)format.Fill.ForeColor.RGB)
                : null,
            GapWidth = BarTypes.Contains(target.ChartType)
                ? (int)target.Parent.GapWidth
                : null,
        };
    }

    // Renames, retypes and places one embedded chart – a placement lays the
    // chart over the cells the position names – and answers with the number of
    // series the chart carries.
    public int SetChart(string sheet, int index, string name, EngineChartType? type, string position)
    {
        Excel.Worksheet ws = Sheet(sheet);
        // ChartObjects counts from 1 while the index here counts from 0.
        Excel.ChartObject target = (Excel.ChartObject)ws.ChartObjects(index + 1);

        (double Left, double Top, double Width, double Height) bounds = default;
        // The position is resolved before the name or type changes, so a bad reference fails
        // before the chart is altered.
        if (position != null)
        {
            Excel.Range place = ws.Range[position];
            bounds = ((double)place.Left, (double)place.Top, (double)place.Width, (double)place.Height);
        }

        if (name != null)
            target.Name = name;

        if (type is { } chartType)
            target.Chart.ChartType = (Excel.XlChartType)chartType;

        if (position != null)
        {
            target.Left = bounds.Left;
            target.Top = bounds.Top;
            target.Width = bounds.Width;
            target.Height = bounds.Height;
        }

        return ((Excel.SeriesCollection)target.Chart.SeriesCollection()).Count;
    }

    public void SetPageSetup(string sheet, EnginePageSetupChange change)
    {
        Excel.Worksheet ws = Sheet(sheet);

        // An empty string clears the print area or title rows, and null leaves them as they are.
        string area = change.RemoveArea ? "" : change.Area == null ? null : GlobalRef(sheet, change.Area);
        string titles = change.ClearRepeatingRows ? "" : change.RepeatingRows == null ? null : GlobalRef(sheet, change.RepeatingRows);

        // Page setup writes are batched while printer communication is off. The caller's setting
        // comes back in the finally block even if a write fails.
        bool communicating = app.PrintCommunication;
        app.PrintCommunication = false;
        try
        {
            Excel.PageSetup setup = ws.PageSetup;

            if (area != null)
                setup.PrintArea = area;

            if (change.Orientation is { } orientation)
                setup.Orientation = orientation == EnginePageOrientation.Landscape
                    ? Excel.XlPageOrientation.xlLandscape
                    : Excel.XlPageOrientation.xlPortrait;

            if (change.FitToPagesWide is not null || change.FitToPagesTall is not null)
            {
                // Zoom reads false only while fit-to-pages is already on. Switching from a zoom
                // also clears both fit limits, so a dimension the change leaves out stays
                // unconstrained.
                object zoom = setup.Zoom;
                if (zoom is not bool || (bool)zoom)
                {
                    setup.Zoom = false;
                    setup.FitToPagesWide = false;
                    setup.FitToPagesTall = false;
                }

                // Zero means no limit in that direction. For example, wide 1 and tall 0 gives one
                // page wide and as many pages tall as needed.
                if (change.FitToPagesWide is { } wide)
                    setup.FitToPagesWide = wide == 0 ? false : wide;

                if (change.FitToPagesTall is { } tall)
                    setup.FitToPagesTall = tall == 0 ? false : tall;
            }

            if (titles != null)
                setup.PrintTitleRows = titles;
        }
        finally
        {
            Restore(() => app.PrintCommunication = communicating);
        }
    }

    // Notes come back in the order a reader meets them – by row, then by
    // column – not the order a Comments collection hands over.
    public List<EngineNote> GetNotes(string sheet)
    {
        Excel.Worksheet ws = Sheet(sheet);

        List<(int Row, int Column, EngineNote Note)> found = new();

        foreach (Excel.Comment comment in ws.Comments)
        {
            // A comment's parent is the cell it is attached to.
            Excel.Range cell = (Excel.Range)comment.Parent;
            found.Add((cell.Row, cell.Column, new EngineNote(
                Bare(cell.get_Address(ReferenceStyle: Excel.XlReferenceStyle.xlA1)),
                comment.Text() ?? "",
                comment.Author ?? "")));
        }

        return found
            .OrderBy(note => note.Row)
            .ThenBy(note => note.Column)
            .Select(note => note.Note)
            .ToList();
    }

    // The text each cell of the range shows, row by row.
    public string[,] GetCells(string range)
    {
        Excel.Range target = Range(range);
        int rows = target.Rows.Count;
        int columns = target.Columns.Count;

        string[,] cells = new string[rows, columns];

        for (int r = 0; r < rows; r++)
            Grid.SetRow(cells, r, columns, c => Shown((Excel.Range)target.Cells[r + 1, c + 1]));

        return cells;
    }

    // Fills the source down over the target, from the source through the
    // target's last cell.
    public void AutoFill(string sheet, string source, string destination)
    {
        Excel.Worksheet ws = Sheet(sheet);
        Excel.Range src = ws.Range[source];
        Excel.Range target = ws.Range[destination];

        // For a rectangular destination, the last linear cell is its bottom-right corner.
        Excel.Range last = (Excel.Range)target.Cells[target.Cells.Count];
        // AutoFill needs a range that includes the source. For example, source A1:B1 and
        // destination A2:B10 fill A1:B10.
        Excel.Range fill = ws.Range[source.Replace("$", "", StringComparison.Ordinal) + ":" + last.Address[false, false, Excel.XlReferenceStyle.xlA1]];
        src.AutoFill(fill, Excel.XlAutoFillType.xlFillDefault);
    }
}
