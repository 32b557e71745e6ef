using System.Text.RegularExpressions;

namespace Mimebex.Excel.Core.Naming;

/// <summary>
/// The character-level rules a defined name must follow before the
/// spreadsheet application will accept it.
/// </summary>
public static class ExcelDefinedName
{
    /// <summary>
    /// Excel's own hard limit on a defined name's length, in characters.
    /// </summary>
    public const int MaxLength = 255;

    /// <summary>
    /// The prefix every Excel-internal defined name carries (`_xlnm.Print_Area`,
    /// and, on the wire, `_xlfn.`, `_xlws.`, `_xludf.`) — reserved; no
    /// user-defined name may begin with it.
    /// </summary>
    public const string ReservedPrefix = "_xl";

    /// <summary>
    /// The longest comment a defined name may carry.
    /// </summary>
    public const int MaxCommentLength = 255;

    /// <summary>
    /// Whether <paramref name="name"/> is a valid defined name, and why not
    /// when it is not.
    /// </summary>
    public static bool IsValid(string? name, out string reason)
    {
        // Checked first because the later checks index name[0].
        if (string.IsNullOrWhiteSpace(name))
        {
            reason = "a defined name cannot be empty or whitespace";
            return false;
        }

        if (name.Length > MaxLength)
        {
            // Excel itself bounds a defined name at 255 characters, so the
            // model shares Excel's bound.
            reason = $"'{name}' is {name.Length} characters; Excel allows at most {MaxLength}";
            return false;
        }

        // char.IsLetter accepts any Unicode letter, not only A–Z.
        if (!(char.IsLetter(name[0]) || name[0] is '_' or '\\'))
        {
            // A defined name must begin with a letter, an underscore or a
            // backslash.
            reason = $"'{name}' must start with a letter, an underscore or a backslash";
            return false;
        }

        // The first character was checked above, hence Skip(1). Distinct lists each bad character
        // once, so "a b-c" reports the space and '-' once each.
        char[] offending = name.Skip(1)
            .Where(c => !char.IsLetterOrDigit(c) && c is not ('.' or '_' or '\\'))
            .Distinct().ToArray();
        if (offending.Length > 0)
        {
            reason = $"'{name}' contains {string.Join(" ", offending)}; a defined name allows only " +
                     "letters, digits, period, underscore and backslash";
            return false;
        }

        // Case-insensitive, so "_XLdata" is rejected too.
        if (name.StartsWith(ReservedPrefix, StringComparison.OrdinalIgnoreCase))
        {
            reason = $"'{name}' starts with '{ReservedPrefix}', which Excel reserves for its own " +
                     "internal names (_xlfn., _xlws., _xludf.) and refuses to let anyone define";
            return false;
        }

        // Rejects "A1" and "XFD1048576", but "ABCD1" passes here because it has more than three
        // letters.
        if (LooksLikeCellReference(name))
        {
            reason = $"'{name}' reads as a cell reference, which Excel will not accept as a name";
            return false;
        }

        // The regex below needs a digit or both letters, so a lone R or C must be caught here.
        if (name.Length == 1 && name[0] is 'C' or 'R' or 'c' or 'r')
        {
            reason = $"'{name}' is reserved — R and C are Excel's row/column shorthand";
            return false;
        }

        // Matches RC, R1C1, r10c, R2 and C3, but not R1A.
        if (Regex.IsMatch(name, @"^([Rr]\d*[Cc]\d*|[Rr]\d+|[Cc]\d+)$"))
        {
            reason = $"'{name}' reads as an R1C1 reference, which Excel will not accept as a name";
            return false;
        }

        reason = string.Empty;
        return true;
    }

    /// <summary>
    /// Throws when <paramref name="name"/> is not a valid defined name, naming
    /// <paramref name="because"/> in the message.
    /// </summary>
    public static string Validate(string name, string because)
    {
        if (!IsValid(name, out var reason))
        {
            throw new ArgumentException($"{because}: {reason}.", nameof(name));
        }

        // Returns the name unchanged so calls can validate inline.
        return name;
    }

    /// <summary>
    /// Throws when <paramref name="comment"/> is longer than Excel will store.
    /// </summary>
    public static void ValidateComment(string name, string? comment)
    {
        // A null comment is allowed, and exactly 255 characters passes.
        if (comment is not null && comment.Length > MaxCommentLength)
        {
            throw new ArgumentException(
                $"The comment on the name '{name}' is {comment.Length} characters; Excel keeps at most {MaxCommentLength} " +
                "in a name's comment. Shorten it.",
                nameof(comment));
        }
    }

    /// <summary>
    /// True when <paramref name="name"/> has the shape of a cell reference:
    /// one to three letters followed by digits only (`A1`, `XFD1048576`),
    /// case-insensitive.
    /// </summary>
    private static bool LooksLikeCellReference(string name)
    {
        // Counts leading letters. An all-letter name such as "ABC" is not a reference.
        int letters = name.TakeWhile(char.IsLetter).Count();
        if (letters is 0 or > 3 || letters == name.Length)
        {
            return false;
        }

        return name.Skip(letters).All(char.IsDigit);
    }
}
