namespace Mimebex.Excel.Core;

/// <summary>
/// Static helpers for working with cell references.
/// </summary>
public static class CellAddressHelper
{
    /// <summary>
    /// Parses a cell address like "A1" or "C10" into column and row numbers.
    /// </summary>
    public static (int Column, int Row) ParseCellAddress(string address)
    {
        var cell = CellAddress.Parse(address);
        return (cell.Column, cell.Row);
    }

    /// <summary>
    /// Converts a column number (1-based) to its letter representation,
    /// e.g. 1 → "A", 26 → "Z", 27 → "AA" (no dollar signs).
    /// </summary>
    public static string ColumnNumberToLetters(int columnNumber)
        => CellAddress.ColumnToLetters(columnNumber);

    /// <summary>
    /// Converts a column letter representation to its column number (1-based),
    /// e.g. "A" → 1, "Z" → 26, "AA" → 27.
    /// </summary>
    public static int ColumnLettersToNumber(string letters)
        => CellAddress.LettersToColumn(letters);

    private static readonly System.Text.RegularExpressions.Regex s_cellRefRegex =
        new(@"(?<![A-Za-z0-9_.])\$?[A-Za-z]+\$?\d+(?![A-Za-z0-9_(\[!])",
            System.Text.RegularExpressions.RegexOptions.Compiled);

    private static readonly System.Text.RegularExpressions.Regex s_singleCellRefRegex =
        new(@"^(?<colabs>\$?)(?<col>[A-Za-z]+)(?<rowabs>\$?)(?<row>\d+)$",
            System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Rebases A1-style references in a formula onto new selected-cell coordinates.
    /// References move by the target delta, clamped at row and column 1.
    /// When <paramref name="respectAbsoluteRefs"/> is true, rows and columns
    /// fixed with '$' keep their numbers.
    /// Leaves names followed by '(' alone to avoid touching worksheet functions.
    /// </summary>
    public static string OffsetA1Formula(string a1Formula, int sourceRow, int sourceCol, int targetRow, int targetCol, bool respectAbsoluteRefs = false)
    {
        var rowOffset = targetRow - sourceRow;
        var colOffset = targetCol - sourceCol;

        // Spans inside which a match is part of a verbatim construct, not a
        // cell reference: "quoted" string literals and 'quoted' sheet names
        // (a doubled quote is an escape) and [external workbook references].
        var verbatim = VerbatimSpans(a1Formula);

        return s_cellRefRegex.Replace(a1Formula, match =>
        {
            if (verbatim.Any(s => match.Index >= s.Start && match.Index < s.End))
                return match.Value;

            return Shift(match.Value, rowOffset, colOffset, respectAbsoluteRefs);
        });
    }

    /// <summary>
    /// Start/end (exclusive) spans of a formula that are verbatim — quoted
    /// text and bracketed workbook references — and so must not be
    /// rebased.
    /// </summary>
    private static List<(int Start, int End)> VerbatimSpans(string formula)
    {
        var spans = new List<(int Start, int End)>();
        var i = 0;
        while (i < formula.Length)
        {
            var c = formula[i];
            if (c is '"' or '\'' or '[')
            {
                var end = c == '[' ? EndOfBrackets(formula, i) : EndOfQuoted(formula, i, c);
                spans.Add((i, end));
                i = end;
            }
            else i++;
        }

        return spans;
    }

    private static int EndOfQuoted(string formula, int start, char quote)
    {
        for (var i = start + 1; i < formula.Length; i++)
        {
            if (formula[i] != quote) continue;
            if (i + 1 < formula.Length && formula[i + 1] == quote)
            {
                i++; // doubled quote inside the literal
                continue;
            }
            return i + 1;
        }

        return formula.Length;
    }

    // Brackets may nest and permit any non-bracket character inside —
    // "[New Book.xlsx]Sheet1!RC" contains a space that would defeat a
    // narrower pattern.
    private static int EndOfBrackets(string formula, int start)
    {
        var depth = 0;
        for (var i = start; i < formula.Length; i++)
        {
            if (formula[i] == '[') depth++;
            else if (formula[i] == ']' && --depth == 0) return i + 1;
        }

        return formula.Length;
    }

    private static string Shift(string reference, int rowOffset, int colOffset, bool respectAbsoluteRefs)
    {
        var match = s_singleCellRefRegex.Match(reference);
        if (!match.Success)
            return reference;

        var colAbs = match.Groups["colabs"].Value;
        var colLetters = match.Groups["col"].Value;
        var rowAbs = match.Groups["rowabs"].Value;
        var rowNum = int.Parse(match.Groups["row"].Value);

        var colNum = CellAddress.LettersToColumn(colLetters);
        var newRow = respectAbsoluteRefs && rowAbs == "$" ? rowNum : Math.Max(1, rowNum + rowOffset);
        var newCol = respectAbsoluteRefs && colAbs == "$" ? colNum : Math.Max(1, colNum + colOffset);

        return $"{colAbs}{CellAddress.ColumnToLetters(newCol)}{rowAbs}{newRow}";
    }
}
