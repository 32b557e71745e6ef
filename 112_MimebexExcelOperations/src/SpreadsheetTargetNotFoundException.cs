using System;
using System.Collections.Generic;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>
/// A name that does not reach anything: whether the workbook, the sheet, the
/// chart, the table or the name is absent, the message says what is present
/// instead.
/// </summary>
/// <remarks>
/// It reports an absence, not a refusal.
/// </remarks>
public sealed class SpreadsheetTargetNotFoundException : InvalidOperationException
{
    /// <summary>
    /// Private, so every message is built by one of the factories below.
    /// </summary>
    private SpreadsheetTargetNotFoundException(string message)
        : base(message)
    {
    }

    public static SpreadsheetTargetNotFoundException Workbook(
        string requested, IEnumerable<string> open)
        => new(WorkbookMessage(requested, open));

    public static SpreadsheetTargetNotFoundException Sheet(
        string requested, string? workbook, IEnumerable<string> sheets)
    {
        // With no workbook named, the message has no workbook scope.
        var scope = workbook is null ? "" : $" in workbook '{workbook}'";
        var message = $"Sheet '{requested}' not found{scope}. Its sheets: {List(sheets)}.";
        // The workbook-name check wins, so at most one hint is appended.
        if (workbook is not null && WorkbookName.Matches(workbook, requested))
        {
            // The name asked for as a sheet is the workbook's own name.
            message +=
                $" '{requested}' is the workbook's name, not a sheet's: qualify a cell with a" +
                " sheet name (Sheet1!B2) or leave it unqualified for the active sheet, and name" +
                " the workbook in the workbook argument.";
        }
        else if (WorkbookAndSheet(requested) is (var book, var sheetName))
        {
            // The name joins a workbook and a sheet; point each at its own argument.
            message +=
                $" '{requested}' names a workbook and a sheet: give the workbook in the workbook argument" +
                $" (workbook: '{book}') and the range on its sheet alone ('{SheetQualifiedReference.Quote(sheetName)}!A1').";
        }

        return new(message);
    }

    /// <summary>[Book]Sheet or Book!Sheet, a sheet name that carries its workbook.</summary>
    private static (string Book, string Sheet)? WorkbookAndSheet(string requested)
    {
        // Both the book and the sheet must be non-empty: "[Sales.xlsx]Q1" gives ("Sales.xlsx",
        // "Q1"), while "[]Q1" and "[Book]" fall through.
        var end = requested.IndexOf(']');
        if (requested.StartsWith('[') && end > 1 && end < requested.Length - 1)
        {
            return (requested[1..end], requested[(end + 1)..]);
        }

        // The "!" needs text on both sides. Quotes are trimmed from each part, so "'My Book'!Data"
        // gives ("My Book", "Data").
        var pivot = requested.IndexOf('!');
        if (pivot <= 0 || pivot >= requested.Length - 1)
        {
            return null;
        }

        return (requested[..pivot].Trim('\''), requested[(pivot + 1)..].Trim('\''));
    }

    public static SpreadsheetTargetNotFoundException NoActiveWorksheet(
        string workbook, IEnumerable<string> sheets)
        => new(
            $"The active sheet of workbook '{workbook}' is not a worksheet. Name one of its sheets: " +
            $"{List(sheets)}.");

    public static SpreadsheetTargetNotFoundException Chart(
        string requested, string sheet, IEnumerable<string> charts)
        => new($"Chart '{requested}' not found on sheet '{sheet}'. Its charts: {List(charts)}.");

    public static SpreadsheetTargetNotFoundException Table(
        string requested, string sheet, IEnumerable<string> tables)
        => new($"Table '{requested}' not found on sheet '{sheet}'. Its tables: {List(tables)}.");

    public static SpreadsheetTargetNotFoundException Name(string requested)
        => new($"Name '{requested}' not found. Use excel_name_list to see the workbook's names.");

    /// <summary>
    /// Public, so callers can report the same text without throwing.
    /// </summary>
    public static string WorkbookMessage(string requested, IEnumerable<string> open)
        => $"Workbook '{requested}' not found. Open workbooks: {List(open)}. " +
           "Use the workbook name exactly as returned by excel_workbook_list (an unsaved workbook has no file extension).";

    private static string List(IEnumerable<string> names)
    {
        // An empty list reads "(none)", so a message never ends in "sheets: .".
        var text = string.Join(", ", names);
        return text.Length == 0 ? "(none)" : text;
    }
}
