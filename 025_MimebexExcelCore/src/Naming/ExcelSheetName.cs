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
}
