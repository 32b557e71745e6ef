namespace Mimebex.Excel.Core.Naming;

/// <summary>
/// The rules a worksheet name must follow before the spreadsheet application
/// will accept it.
/// </summary>
public static class ExcelSheetName
{
    /// <summary>
    /// Excel's own hard limit on a worksheet name's length, in characters.
    /// </summary>
    public const int MaxLength = 31;

    /// <summary>
    /// The characters Excel refuses anywhere in a worksheet name.
    /// </summary>
    private static readonly char[] InvalidChars = [':', '\\', '/', '?', '*', '[', ']'];

    /// <summary>
    /// Turns any text (e.g. a file name) into a name Excel accepts for a
    /// worksheet: each forbidden character becomes '_', apostrophes are taken
    /// off both ends (Excel refuses a name that starts or ends with one), the
    /// result is cut to 31 characters, and a name left blank becomes "Sheet".
    /// </summary>
    public static string Sanitize(string? name)
    {
        var chars = (name ?? string.Empty).ToCharArray();
        for (var i = 0; i < chars.Length; i++)
        {
            if (Array.IndexOf(InvalidChars, chars[i]) >= 0)
            {
                chars[i] = '_';
            }
        }

        var result = new string(chars).Trim().Trim('\'');
        if (result.Length > MaxLength)
        {
            result = result[..MaxLength].TrimEnd('\'');
        }

        return string.IsNullOrWhiteSpace(result) ? "Sheet" : result;
    }

    /// <summary>
    /// A name Excel accepts (see <see cref="Sanitize"/>) that none of
    /// <paramref name="existing"/> already has — Excel compares sheet names
    /// ignoring case. A taken name gets " (2)", " (3)", … as Excel does for a
    /// copied sheet, the base cut so the whole stays within 31 characters.
    /// </summary>
    public static string Free(string? name, IEnumerable<string> existing)
    {
        var taken = new HashSet<string>(existing ?? [], StringComparer.OrdinalIgnoreCase);
        var baseName = Sanitize(name);
        var candidate = baseName;
        for (var n = 2; taken.Contains(candidate); n++)
        {
            var suffix = $" ({n})";
            candidate = baseName[..Math.Min(baseName.Length, MaxLength - suffix.Length)].TrimEnd() + suffix;
        }

        return candidate;
    }
}
