using Microsoft.Office.Interop.Excel;
using Mimebex.Excel.Core;
using Mimebex.Excel.Interop.Services;
using Mimebex.Excel.Operations;

namespace Mimebex.Excel.Interop;

/// <summary>
/// Resolves workbook/sheet/chart targets from Excel.
/// </summary>
/// <remarks>
/// <para>Resolution is intentionally best-effort across three dimensions: workbook name
/// (full name, stem, witha <c>.xlsx</c> extension, or case-variant), sheet name (case-insensitive),
/// and chart id (COM lookup). COM failures on <see cref="ChartObjects.Item(object)"/> are
/// translated into <see cref="SpreadsheetTargetNotFoundException"/> so the agent gets a uniform
/// "not found" signal.</para>
/// </remarks>
internal static class ExcelTargets
{
    /// <summary>
    /// Returns the host <see cref="Application"/> from <paramref name="accessor"/>, throwing
    /// <see cref="InvalidOperationException"/> when Excel is not available.
    /// </summary>
    public static Application RequireApp(IExcelApplicationAccessor accessor)
        => accessor.Application
            ?? throw new InvalidOperationException("Excel is not available.");

    /// <summary>
    /// Resolves a workbook by name (empty/null resolves to the active workbook).
    /// </summary>
    /// <param name="app">Host application.</param>
    /// <param name="workbook">Target name, with or without <c>.xlsx</c> extension; null/empty
    /// resolves to <see cref="Application.ActiveWorkbook"/>.</param>
    /// <exception cref="SpreadsheetTargetNotFoundException">Named workbook not currently open.</exception>
    /// <exception cref="InvalidOperationException">Empty/null <paramref name="workbook"/> with no
    /// active workbook.</exception>
    public static Workbook RequireWorkbook(Application app, string? workbook)
    {
        // A name of only spaces is not empty, so it goes to name matching and does not fall back
        // to the active workbook.
        if (string.IsNullOrEmpty(workbook))
        {
            // ActiveWorkbook is null when no workbook is open. That case throws
            // InvalidOperationException rather than a not-found error, because no requested name
            // exists to report.
            return app.ActiveWorkbook
                ?? throw new InvalidOperationException("No workbook is open.");
        }

        // The open workbooks are read once into a list, so matching and the candidate names in the
        // error use the same set.
        var open = app.Workbooks.Cast<Workbook>().ToList();
        // A null match means no open workbook fits, and the error reports the name exactly as
        // requested.
        var match = WorkbookName.ResolveBest(open, wb => wb.Name, workbook);
        return match
            ?? throw SpreadsheetTargetNotFoundException.Workbook(workbook, open.Select(wb => wb.Name));
    }

    /// <summary>
    /// Resolves a worksheet by name within <paramref name="workbook"/> (empty/null resolves to
    /// the workbook's active worksheet).
    /// </summary>
    /// <param name="app">Host application.</param>
    /// <param name="sheetName">Target name. Empty/null resolves to the active worksheet.</param>
    /// <param name="workbook">Owning workbook name. Empty/null resolves to the active workbook.</param>
    /// <exception cref="SpreadsheetTargetNotFoundException">Named workbook not open, sheet not found
    /// in the workbook, or no active worksheet.</exception>
    /// <exception cref="InvalidOperationException">Empty/null <paramref name="workbook"/> with no
    /// active workbook.</exception>
    public static Worksheet RequireSheet(Application app, string? sheetName, string? workbook)
    {
        var wb = RequireWorkbook(app, workbook);
        return RequireSheet(wb, sheetName);
    }

    /// <summary>
    /// Resolves a worksheet by name within an already-resolved workbook.
    /// </summary>
    public static Worksheet RequireSheet(Workbook wb, string? sheetName)
    {
        if (string.IsNullOrEmpty(sheetName))
        {
            // ActiveSheet may not be a worksheet (for example, a chart sheet). The cast then
            // yields null and is reported as no active worksheet, with the worksheet names as
            // candidates.
            return wb.ActiveSheet as Worksheet
                ?? throw SpreadsheetTargetNotFoundException.NoActiveWorksheet(wb.Name, SheetNames(wb));
        }

        // Worksheets holds worksheets only, so a chart sheet's name never matches here.
        foreach (Worksheet sheet in wb.Worksheets)
        {
            // Ordinal ignore-case comparison, so "sales" finds "Sales". The first match is
            // returned.
            if (sheet.Name.Equals(sheetName, StringComparison.OrdinalIgnoreCase))
            {
                return sheet;
            }
        }

        throw SpreadsheetTargetNotFoundException.Sheet(sheetName, wb.Name, SheetNames(wb));
    }

    /// <summary>
    /// Resolves a chart object by id on a worksheet.
    /// </summary>
    /// <param name="sheet">Owning worksheet.</param>
    /// <param name="chartId">Chart name/id as it appears in the workbook's
    /// <see cref="ChartObjects.Item(object)"/> lookup.</param>
    /// <exception cref="SpreadsheetTargetNotFoundException">No such chart on the sheet.</exception>
    /// <remarks>
    /// The chart collection is held in a local so that, when the lookup fails, it can be
    /// enumerated to list the available chart names.
    /// </remarks>
    public static ChartObject RequireChart(Worksheet sheet, string chartId)
    {
        // Type.Missing requests the whole chart collection rather than a single chart.
        var chartObjects = (ChartObjects)((_Worksheet)sheet).ChartObjects(Type.Missing);
        try
        {
            // A string argument is looked up by name. An unknown name surfaces as one of the
            // caught exceptions, and any other exception propagates unchanged.
            return (ChartObject)chartObjects.Item(chartId);
        }
        catch (Exception ex) when (ex is ArgumentException or System.Runtime.InteropServices.COMException)
        {
            // Chart names are enumerated only when the lookup fails, so a successful lookup costs
            // no extra COM calls.
            var candidates = new List<string>();
            foreach (ChartObject chart in chartObjects)
            {
                candidates.Add(chart.Name);
            }

            throw SpreadsheetTargetNotFoundException.Chart(chartId, sheet.Name, candidates);
        }
    }

    /// <summary>Materialises the worksheet name list for "did you mean" candidate inclusion.</summary>
    private static List<string> SheetNames(Workbook wb)
        => wb.Worksheets.Cast<Worksheet>().Select(s => s.Name).ToList();
}
