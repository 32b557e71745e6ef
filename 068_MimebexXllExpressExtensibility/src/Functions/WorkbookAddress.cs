using System.Linq;

namespace Mimebex.XllExpress.Extensibility.Functions;

/// <summary>
/// A parsed reference to a range on a sheet of a workbook.
/// </summary>
/// <remarks>
/// <para><see cref="SheetAddress"/> gives the sheet-qualified form, with the
/// sheet name quoted where it needs it: <c>Sheet1!B5</c> or
/// <c>'Summary, Q3'!A1:B5</c>.</para>
/// <para><see cref="Workbook"/> identifies the workbook, and is <c>null</c>
/// when the address carries no bracketed workbook prefix.</para>
/// </remarks>
public sealed record WorkbookAddress(string? Workbook, string Sheet, string Reference)
{
    /// <summary>
    /// Builds the address of a single cell from a sheet name as Excel Dna
    /// gives it, such as <c>[Book1]Sheet1</c>, and zero-based row and
    /// column indexes.
    /// </summary>
    public static WorkbookAddress FromSheetName(string sheetName, int row, int column)
    {
        ArgumentNullException.ThrowIfNull(sheetName);

        (string? workbook, string sheet) = SplitSheetName(sheetName);
        // Rows are zero-based here but one-based in a reference: row 4, column 1 gives B5.
        return new WorkbookAddress(workbook, sheet, $"{ColumnLetters(column)}{row + 1}");
    }

    /// <summary>
    /// Parses a cell address as an Excel function receives it from Excel
    /// Dna, such as <c>'Sheet 1'!B5</c>, <c>[Examples.xlam]Reports!$B$5</c>
    /// or <c>'[Examples.xlam]Reports 2'!$B$5</c>.
    /// </summary>
    public static WorkbookAddress? Parse(string? address)
    {
        // Null, empty or all-whitespace input yields null rather than throwing.
        if (string.IsNullOrWhiteSpace(address))
        {
            return null;
        }

        // The last '!' is taken, so a '!' inside a quoted sheet name stays with the sheet part.
        int bang = address.LastIndexOf('!');
        // A '!' first leaves no sheet, and one last leaves no reference; neither parses.
        if (bang <= 0 || bang == address.Length - 1)
        {
            return null;
        }

        string sheetPart = address[..bang];
        string reference = address[(bang + 1)..];

        // The whole sheet part is quoted together, so a quoted external
        // name must be unwrapped before the workbook prefix is checked.
        if (sheetPart.Length >= 2 && sheetPart[0] == '\'' && sheetPart[^1] == '\'')
        {
            // Inside quotes a doubled apostrophe stands for one, so 'Bob''s'!A1 gives the sheet
            // Bob's.
            sheetPart = sheetPart[1..^1].Replace("''", "'");
        }

        (string? workbook, string sheet) = SplitSheetName(sheetPart);
        // A bare prefix such as [Book1]!A1 leaves an empty sheet name, which does not parse.
        if (sheet.Length == 0)
        {
            return null;
        }

        return new WorkbookAddress(workbook, sheet, reference);
    }

    /// <summary>
    /// The workbook named in the address, or <c>null</c> if it names none
    /// or does not parse.
    /// </summary>
    public static string? WorkbookOf(string? address) => Parse(address)?.Workbook;

    /// <summary>
    /// The sheet-qualified reference, such as <c>Sheet1!B5</c> or
    /// <c>'Summary, Q3'!A1:B5</c>.
    /// </summary>
    public string SheetAddress => $"{QuoteIfNeeded(Sheet, Sheet)}!{Reference}";

    /// <summary>
    /// Extends the reference so that it runs from this address's reference
    /// to that of <paramref name="last"/>.
    /// </summary>
    /// <remarks>
    /// When <paramref name="last"/> is <c>null</c> or has the same reference,
    /// <c>this</c> is returned, as a collapsed range reads better as a single
    /// cell.
    /// </remarks>
    public WorkbookAddress Through(WorkbookAddress last) =>
        last is not null && last.Reference != Reference
            ? this with { Reference = $"{Reference}:{last.Reference}" }
            : this;

    /// <inheritdoc/>
    /// <remarks>
    /// When there is a workbook, its name is added in brackets before the
    /// sheet and the two are quoted together; otherwise this is
    /// <see cref="SheetAddress"/>.
    /// </remarks>
    public override string ToString() =>
        Workbook is not null
            ? $"'{$"[{Workbook}]{Sheet}".Replace("'", "''")}'!{Reference}"
            : SheetAddress;

    /// <summary>
    /// Splits a bracketed workbook prefix off a sheet name, if there is one.
    /// </summary>
    private static (string? Workbook, string Sheet) SplitSheetName(string sheetName)
    {
        // Excel Dna gives a name of another open workbook as `[Book1]Sheet1`,
        // and as `'[Book 2.xlsx]Sheet 1'` once it contains anything that needs
        // quotes.
        if (sheetName.StartsWith('['))
        {
            // A name starting with '[' but with no ']' falls through and is kept whole as the
            // sheet.
            int close = sheetName.IndexOf(']');
            if (close > 0)
            {
                // [Book1]Sheet1 splits into Book1 and Sheet1.
                return (sheetName[1..close], sheetName[(close + 1)..]);
            }
        }

        return (null, sheetName);
    }

    /// <summary>
    /// Quotes <paramref name="text"/> unless <paramref name="sheet"/> needs no
    /// quotes in a sheet reference: letters, digits, dots and underscores,
    /// starting with a letter or an underscore.
    /// </summary>
    private static string QuoteIfNeeded(string text, string sheet)
    {
        // Plainness is judged on the sheet alone, even when the text being quoted is longer. An
        // empty sheet is always quoted, and Summary, Q3 is quoted for its comma and space.
        bool plain = sheet.Length > 0
            && (char.IsLetter(sheet[0]) || sheet[0] == '_')
            && sheet.All(c => char.IsLetterOrDigit(c) || c is '_' or '.');

        // Embedded apostrophes are doubled, as they are in Excel's own quoting.
        return plain ? text : $"'{text.Replace("'", "''")}'";
    }

    private static string ColumnLetters(int column)
    {
        string letters = string.Empty;
        // Bijective base 26 with no zero digit: column 0 gives A, 25 gives Z, 26 gives AA, and 701
        // gives ZZ. A negative column gives no letters.
        for (int n = column + 1; n > 0; n = (n - 1) / 26)
        {
            char c = (char)('A' + (n - 1) % 26);
            letters = c + letters;
        }
        return letters;
    }
}
