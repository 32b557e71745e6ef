/*
 * Sizes the columns and rows of worksheet ranges through Excel COM, and converts between Excel's
 * raw values and the engine's numbers and colour strings. Each write runs inside Change and each
 * read inside Target, both given text naming the sheet and address. Uniform reports one size only
 * when every line in a range matches, and Hex and Bgr convert between Excel's integers and
 * "#RRGGBB" text.
 */
using System;
using System.Globalization;
using Microsoft.Office.Interop.Excel;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop;

public sealed partial class ComWorkbookEngine
{
    public void SetColumnWidth(string sheet, string address, double points)
    {
        var range = Range(sheet, address);
        Change(() =>
        {
            var columns = (Microsoft.Office.Interop.Excel.Range)range.Columns[1];
            // Width is in points but ColumnWidth is in characters, so each pass rescales by the
            // measured ratio, up to five times, stopping within 0.75 points. For example, at 48
            // points and 8 characters, a 60-point target gives 8*60/48 = 10 characters. If either
            // reading is missing, it assumes 6 points per character.
            for (var attempt = 0; attempt < 5; attempt++)
            {
                var width = Number(columns.Width) ?? 0;
                if (Math.Abs(width - points) < 0.75)
                    return;
                var characters = Number(columns.ColumnWidth) ?? 0;
                var target = width > 0 && characters > 0
                    ? characters * points / width
                    : points / 6;
                range.ColumnWidth = Math.Clamp(target, 0, 255);
            }
        }, $"setting the column width of {sheet}!{address}");
    }

    public double? GetRowHeight(string sheet, string address){
        var range = Range(sheet, address);
        return Target(() => Uniform(range.Rows, false), "reading the row height of " + sheet + "!" + address); }
    public void SetRowHeight(string sheet, string address, double points){ var range = Range(sheet, address); Change(() => { range.RowHeight = points; }, "setting the row height of " + sheet + "!" + address); }
    public void AutofitColumns(string sheet, string address){ var range = Range(sheet, address); Change(() => range.Columns.AutoFit(), "fitting the columns of " + sheet + "!" + address); }
    public void AutofitRows(string sheet, string address){ var range = Range(sheet, address); Change(() => range.Rows.AutoFit(), "fitting the rows of " + sheet + "!" + address); }
    /// <summary>
    /// Inside borders exist only when the range spans more than one row or column, while edges
    /// always apply.
    /// </summary>
    static bool HasLines(Microsoft.Office.Interop.Excel.Range range, EngineBorderSide side) => side switch
    {
        EngineBorderSide.InsideHorizontal => range.Rows.Count > 1,
        EngineBorderSide.InsideVertical => range.Columns.Count > 1,
        _ => true,
    };
    /// <summary>
    /// Any side not listed here, InsideHorizontal included, maps to the inside horizontal border.
    /// </summary>
    static XlBordersIndex Index(EngineBorderSide side) => side switch
    {
        EngineBorderSide.EdgeTop => XlBordersIndex.xlEdgeTop,
        EngineBorderSide.EdgeBottom => XlBordersIndex.xlEdgeBottom,
        EngineBorderSide.EdgeLeft => XlBordersIndex.xlEdgeLeft,
        EngineBorderSide.EdgeRight => XlBordersIndex.xlEdgeRight,
        EngineBorderSide.InsideVertical => XlBordersIndex.xlInsideVertical,
        _ => XlBordersIndex.xlInsideHorizontal,
    };
    static double? Uniform(Microsoft.Office.Interop.Excel.Range lines, bool columns)
    {
        double? Size(Microsoft.Office.Interop.Excel.Range line) => Number(columns ? line.Width : line.Height);
        var count = lines.Count;
        if (Size((Microsoft.Office.Interop.Excel.Range)lines[1]) is not { } first)
            return null;
        // Past 1000 lines it skips the per-line loop and compares the range's total size with
        // first times count, allowing 0.01 per line. For example, 2000 rows of 15 points pass when
        // the total is within 20 of 30000.
        if (count > 1000) return Size(lines) is { } total && Math.Abs(total - first * count) < 0.01 * count ? first : null;
        for (var index = 2; index <= count; index++)
            if (Size((Microsoft.Office.Interop.Excel.Range)lines[index]) is not { } next || Math.Abs(next - first) > 0.01)
                return null;
        return first;
    }
    /// <summary>
    /// Only int, double or short values convert; anything else yields null.
    /// </summary>
    static int? Code(object value) => value is int or double or short
        ? Convert.ToInt32(value, CultureInfo.InvariantCulture)
        : null;
    static double? Number(object value) =>
        value is int or double or float or short or decimal
            ? Convert.ToDouble(value, CultureInfo.InvariantCulture)
            : null;
    static string Hex(object value)
    {
        if (Number(value) is not { } number) return null;
        // The low byte holds red, so 255 becomes "#FF0000".
        var bgr = (int)number;
        return $"#{bgr & 255:X2}{bgr >> 8 & 255:X2}{bgr >> 16 & 255:X2}";
    }
    static int Bgr(string hex){
        // Excel's color helpers use BGR; the user-facing format uses RGB.
        var color = int.Parse(hex.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        // Swaps the red and blue bytes and keeps green, so "#FF8000" becomes 0x0080FF.
        return (color & 255) << 16 | color & 65280 | color >> 16 & 255; }
}
