using System.Globalization;
using System.Text.RegularExpressions;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop;

/// <summary>
/// The checks an engine call runs on what it is handed before the workbook is touched: a value it
/// can't take is refused with an <see cref="ArgumentException"/> naming it, rather than as half an edit.
/// </summary>
internal static partial class EngineChecks
{
    /// <summary>A series style's colours are <c>#RRGGBB</c>; its marker size and gap width lie in Excel's ranges (2–72, 0–500).</summary>
    public static void Check(EngineSeriesStyle style)
    {
        Color(style.LineColor, nameof(style.LineColor));
        Color(style.FillColor, nameof(style.FillColor));
        Color(style.MarkerColor, nameof(style.MarkerColor));
        if (style.MarkerSize is < 2 or > 72)
            throw new ArgumentOutOfRangeException(nameof(style), $"A marker size is 2 to 72 points, not {style.MarkerSize}.");
        if (style.GapWidth is < 0 or > 500)
            throw new ArgumentOutOfRangeException(nameof(style), $"A gap width is 0 to 500 percent, not {style.GapWidth}.");
    }

    /// <summary>A validation rule has a formula, and a second one when it compares between two bounds.</summary>
    public static void Check(EngineValidation validation)
    {
        Formulas(validation.Formula, validation.Comparison, validation.Formula2, nameof(validation));
    }

    /// <summary>A cell-value rule names its comparison; every rule has a formula and <c>#RRGGBB</c> colours.</summary>
    public static void Check(EngineConditionalFormatRule rule)
    {
        if (rule.Type == EngineConditionalFormatType.CellValue && rule.Comparison is null)
            throw new ArgumentException("A cell-value rule needs a comparison.", nameof(rule));
        Formulas(rule.Formula, rule.Comparison, rule.Formula2, nameof(rule));
        Color(rule.FillColor, nameof(rule.FillColor));
        Color(rule.FontColor, nameof(rule.FontColor));
    }

    /// <summary>
    /// Rows to repeat on every printed page, as Excel takes them: <c>1:2</c>, <c>$1:$2</c> or a single
    /// <c>3</c> become <c>$1:$2</c> and <c>$3:$3</c>.
    /// </summary>
    public static string TitleRows(string rows)
    {
        Match match = RowSpan().Match(rows.Trim());
        if (!match.Success)
            throw new ArgumentException($"'{rows}' isn't a row or a run of rows such as 1:2.", nameof(rows));
        int first = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
        int last = match.Groups[2].Success ? int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) : first;
        if (first < 1 || last < first)
            throw new ArgumentException($"'{rows}' isn't a run of rows from the first to the last.", nameof(rows));
        return $"${first}:${last}";
    }

    /// <summary>A page count to fit to: zero for no limit that way, never below.</summary>
    public static void Pages(int pages, string name)
    {
        if (pages < 0)
            throw new ArgumentOutOfRangeException(name, $"A page count is 0 (no limit) or more, not {pages}.");
    }

    private static void Formulas(string formula, EngineComparison? comparison, string? formula2, string name)
    {
        if (string.IsNullOrWhiteSpace(formula))
            throw new ArgumentException("The rule needs a formula.", name);
        if (comparison is EngineComparison.Between or EngineComparison.NotBetween && string.IsNullOrWhiteSpace(formula2))
            throw new ArgumentException($"A {comparison} rule needs a second formula.", name);
    }

    private static void Color(string? color, string name)
    {
        if (color is not null && !HexColor().IsMatch(color))
            throw new ArgumentException($"'{color}' isn't a colour written #RRGGBB.", name);
    }

    [GeneratedRegex("^#[0-9A-Fa-f]{6}$")]
    private static partial Regex HexColor();

    [GeneratedRegex(@"^\$?(\d+)(?::\$?(\d+))?$")]
    private static partial Regex RowSpan();
}
