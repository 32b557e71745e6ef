/*
 * Reads the formatting of one Excel range through COM interop and turns it into an engine-neutral
 * EngineFormat. Font, fill, alignment and wrap settings are read from the range's Font and
 * Interior objects. The Number, Code and Hex helpers from the rest of the partial class convert
 * raw COM values. Excel enum codes are mapped one by one to the matching engine enums.
 */
using Mimebex.Excel.Core;
using System.Runtime.InteropServices;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop;

using Excel = Microsoft.Office.Interop.Excel;

public sealed partial class ComWorkbookEngine
{
    /// <summary>
    /// Any property whose COM value is not of the expected type, or whose code has no engine
    /// counterpart, is left null rather than given a default.
    /// </summary>
    private EngineFormat CreateFormat(Excel.Range range)
    {
        // Font and Interior are fetched once and reused for all of their properties below.
        var font = range.Font;
        var interior = range.Interior;

        // FillColor is read only when ColorIndex gives a code other than xlColorIndexNone. A range
        // with no fill therefore gets a null FillColor instead of whatever Interior.Color reports.
        // The casts with "as bool?" give null whenever the returned value is not a bool.
        return new EngineFormat
        {
            FontName = font.Name as string,
            FontSize = Number(font.Size),
            Bold = font.Bold as bool?,
            Italic = font.Italic as bool?,
            Underline = Code(font.Underline) switch
            {
                (int)Excel.XlUnderlineStyle.xlUnderlineStyleNone => EngineUnderline.None,
                (int)Excel.XlUnderlineStyle.xlUnderlineStyleSingle => EngineUnderline.Single,
                (int)Excel.XlUnderlineStyle.xlUnderlineStyleDouble => EngineUnderline.Double,
                (int)Excel.XlUnderlineStyle.xlUnderlineStyleSingleAccounting => EngineUnderline.SingleAccountant,
                (int)Excel.XlUnderlineStyle.xlUnderlineStyleDoubleAccounting => EngineUnderline.DoubleAccountant,
                _ => null
            },
            Strikethrough = font.Strikethrough as bool?,
            FontColor = Hex(font.Color),
            FillColor = Code(interior.ColorIndex) is var colorIndex && colorIndex is not null && colorIndex != (int)Excel.XlColorIndex.xlColorIndexNone
                ? Hex(interior.Color)
                : null,
            HorizontalAlignment = Code(range.HorizontalAlignment) switch
            {
                (int)Excel.XlHAlign.xlHAlignGeneral => EngineHorizontalAlignment.General,
                (int)Excel.XlHAlign.xlHAlignLeft => EngineHorizontalAlignment.Left,
                (int)Excel.XlHAlign.xlHAlignCenter => EngineHorizontalAlignment.Center,
                (int)Excel.XlHAlign.xlHAlignRight => EngineHorizontalAlignment.Right,
                (int)Excel.XlHAlign.xlHAlignFill => EngineHorizontalAlignment.Fill,
                (int)Excel.XlHAlign.xlHAlignJustify => EngineHorizontalAlignment.Justify,
                (int)Excel.XlHAlign.xlHAlignCenterAcrossSelection => EngineHorizontalAlignment.CenterAcrossSelection,
                (int)Excel.XlHAlign.xlHAlignDistributed => EngineHorizontalAlignment.Distributed,
                _ => null
            },
            VerticalAlignment = Code(range.VerticalAlignment) switch
            {
                (int)Excel.XlVAlign.xlVAlignTop => EngineVerticalAlignment.Top,
                (int)Excel.XlVAlign.xlVAlignCenter => EngineVerticalAlignment.Center,
                (int)Excel.XlVAlign.xlVAlignBottom => EngineVerticalAlignment.Bottom,
                (int)Excel.XlVAlign.xlVAlignJustify => EngineVerticalAlignment.Justify,
                (int)Excel.XlVAlign.xlVAlignDistributed => EngineVerticalAlignment.Distributed,
                _ => null
            },
            WrapText = range.WrapText as bool?
        };
    }
}
