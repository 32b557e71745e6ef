/*
 * Reads, adds and clears conditional formats on a worksheet through Excel's COM FormatConditions
 * collection, translating between Excel's condition objects and the engine's rule records. Reading
 * walks the sheet-wide collection by position, skips data bars and icon sets, and reports
 * expression conditions with the leading equals sign removed from their formula, while cell-value
 * conditions keep their comparison and both formulas. Adding checks the rule before any COM work,
 * resolves the range, creates either an expression or a cell-value condition, moves it to last
 * priority and writes only the colours and bold the rule sets.
 */
using System.Drawing;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop;

using Excel = Microsoft.Office.Interop.Excel;

/// <content>Conditional formatting.</content>
public sealed partial class ComWorkbookEngine
{
    /// <inheritdoc />
    public IReadOnlyList<EngineConditionalFormat> GetConditionalFormats(string sheet)
    {
        return Target(() =>
        {
            // Going through Cells takes in every cell of the sheet, so conditions applied to any
            // range on it are listed.
            Excel.FormatConditions conditions = Sheet(sheet).Cells.FormatConditions;
            var formats = new List<EngineConditionalFormat>();

            // The COM collection is 1-based, so a sheet with 3 conditions reads Item(1), Item(2)
            // and Item(3).
            for (int position = 1; position <= conditions.Count; position += 1)
            {
                // Not every format condition is one this engine has written — a data bar or icon set has no
                // formula to report, and pretending one does would say something that isn't there.
                if (conditions.Item(position) is not Excel.FormatCondition condition
                    || condition.Type is (int)Excel.XlFormatConditionType.xlDataBar
                        or (int)Excel.XlFormatConditionType.xlIconSet)
                {
                    continue;
                }

                // Expression conditions carry no operator or second formula, so both come back
                // null and the formula loses its equals sign, e.g. "=A1>5" becomes "A1>5";
                // cell-value conditions keep Formula1 as Excel returns it.
                var rule = new EngineConditionalFormatRule
                {
                    Type = condition.Type == (int)Excel.XlFormatConditionType.xlExpression
                        ? EngineConditionalFormatType.Expression
                        : EngineConditionalFormatType.CellValue,
                    Comparison = condition.Type == (int)Excel.XlFormatConditionType.xlExpression
                        ? null
                        : Comparison(condition.Operator),
                    Formula = condition.Type == (int)Excel.XlFormatConditionType.xlExpression
                        ? StripEquals(condition.Formula1)
                        : condition.Formula1,
                    Formula2 = condition.Type == (int)Excel.XlFormatConditionType.xlExpression ? null : condition.Formula2,
                    FillColor = Hex(condition.Interior.Color),
                    // The engine only ever writes one colour for the text, so a format with more in it than that
                    // is one written outside it — and reporting a colour back would pretend there was only one.
                    FontColor = !Painted(condition.Font.ColorIndex)
                        ? null
                        : Hex(condition.Font.Color),
                    Bold = condition.Font.Bold is bool bold ? bold : null,
                    StopIfTrue = condition.StopIfTrue,
                };
                // Excel's Address defaults to the absolute form, e.g. $A$1:$B$4.
                formats.Add(new EngineConditionalFormat(condition.AppliesTo.Address, rule));
            }

            return formats;
        }, "reading the conditional formats of '" + sheet + "'");
    }

    /// <inheritdoc />
    public void AddConditionalFormat(
        string sheet, string address, EngineConditionalFormatRule rule)
    {
        ArgumentNullException.ThrowIfNull(rule);
        // The rule is checked before the range is resolved or anything is written to the workbook.
        EngineChecks.Check(rule);

        Excel.Range range = Range(sheet, address);
        Change(
            () =>
            {
                if (rule.Type == EngineConditionalFormatType.Expression)
                {
                    // An expression condition needs only Formula1, so every other argument is
                    // Type.Missing and Excel uses its defaults.
                    Excel.FormatCondition condition = (Excel.FormatCondition)range.FormatConditions.Add(
                        Excel.XlFormatConditionType.xlExpression,
                        Type.Missing,
                        rule.Formula,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing);
                    // Moving the new condition after the existing ones means conditions added one
                    // after another are evaluated in the order they were added.
                    condition.SetLastPriority();

                    // Only the properties the rule sets are written; a null leaves the new
                    // condition at Excel's default.
                    if (rule.FillColor is { } expressionFill) { condition.Interior.Color = Bgr(expressionFill); }
                    if (rule.FontColor is { } expressionFont) { condition.Font.Color = Bgr(expressionFont); }
                    if (rule.Bold is { } expressionBold) { condition.Font.Bold = expressionBold; }
                    // StopIfTrue is always written, unlike the optional formatting above.
                    condition.StopIfTrue = rule.StopIfTrue;
                    return;
                }

                // A cell-value rule that reaches here with no Comparison throws
                // InvalidOperationException from .Value; a null Formula2 becomes Type.Missing, so
                // single-formula operators get no second argument.
                Excel.FormatCondition cell = (Excel.FormatCondition)range.FormatConditions.Add(
                    Excel.XlFormatConditionType.xlCellValue,
                    Operator: Operator(rule.Comparison!.Value),
                    Formula1: rule.Formula,
                    Formula2: rule.Formula2 ?? Type.Missing);
                cell.SetLastPriority();

                if (rule.FillColor is { } fill) { cell.Interior.Color = Bgr(fill); }
                if (rule.FontColor is { } font) { cell.Font.Color = Bgr(font); }
                if (rule.Bold is { } bold) { cell.Font.Bold = bold; }
                cell.StopIfTrue = rule.StopIfTrue;
            },
            $"adding a conditional format to '{address}' on '{sheet}'",
            "a formula Excel can't read");
    }

    /// <inheritdoc />
    public void ClearConditionalFormats(string sheet)
    {
        Excel.Worksheet worksheet = Sheet(sheet);
        // Deleting through Cells removes every conditional format on the sheet, including any not
        // added by this engine.
        Change(() => worksheet.Cells.FormatConditions.Delete(), "deleting the conditional formats of '" + sheet + "'");
    }

    /// <summary>An expression's formula without its leading <c>=</c>.</summary>
    private static string StripEquals(string formula) =>
        formula.StartsWith('=') ? formula[1..] : formula;
}
