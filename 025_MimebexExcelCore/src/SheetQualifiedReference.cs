using System.Text.RegularExpressions;

namespace Mimebex.Excel.Core;

/// <summary>
/// Helpers for building and parsing sheet-qualified A1 references — the
/// "RangeAddress" form Excel round-trips: <c>'Total Bonus'!H5</c>,
/// <c>Sheet1!A1:B2</c>.
/// </summary>
public static partial class SheetQualifiedReference
{
    [GeneratedRegex(@"^[Rr]\d*([Cc]\d*)?$|^[Cc]\d*$")]
    private static partial Regex R1C1Reference();

    [GeneratedRegex(@"^[A-Za-z]{1,3}\d{1,7}$")]
    private static partial Regex A1Shape();

    /// <summary>
    /// Excel rejects sheet names that are legal cell references (e.g. A1,
    /// XFA99) — quoting is required to override that.
    /// </summary>
    private static bool IsCellOnTheGrid(string name)
        => A1Shape().IsMatch(name)
            && CellAddress.TryParse(name, out var address)
            && address.Column <= 16384
            && address.Row <= 1048576;

    /// <summary>
    /// Quotes a sheet name when bare use would parse as something else:
    /// a name that does not start with a letter or underscore, contains
    /// anything but letters/digits/underscore/period, or reads as an A1 cell
    /// on the grid or an R1C1 reference.
    /// </summary>
    public static string Quote(string sheet)
    {
        if (string.IsNullOrEmpty(sheet))
        {
            return sheet ?? "";
        }

        var needsQuotes = !((char.IsLetter(sheet[0]) || sheet[0] == '_') &&
            sheet.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '.') &&
            !IsCellOnTheGrid(sheet) &&
            !R1C1Reference().IsMatch(sheet));

        return needsQuotes
            ? "'" + sheet.Replace("'", "''") + "'"
            : sheet;
    }

    /// <summary>
    /// Sheet-qualified address: <c>'Name'!A1</c> when a sheet is given,
    /// the bare <c>A1</c> otherwise.
    /// </summary>
    public static string Format(string? sheet, string address)
        => string.IsNullOrEmpty(sheet) ? address : Quote(sheet) + "!" + address;

    /// <summary>
    /// Splits "'Total Bonus'!H5" into (sheet "Total Bonus", "H5"). An
    /// unqualified reference comes back with a null sheet.
    /// </summary>
    public static (string? Sheet, string Address) Split(string reference)
    {
        var bang = reference.LastIndexOf('!');
        if (bang < 0)
        {
            return (null, reference.Trim());
        }

        var rawSheet = reference[..bang].Trim();
        var sheet = rawSheet.Length >= 2 && rawSheet[0] == '\'' && rawSheet[^1] == '\''
            ? rawSheet[1..^1].Replace("''", "'")
            : rawSheet.Trim('\'');

        return (sheet.Length == 0 ? null : sheet, reference[(bang + 1)..].Trim());
    }
}
