using System.Text.RegularExpressions;

namespace Mimebex.Excel.Core.Compatibility;

/// <summary>
/// The add-in's own worksheet functions (registered under the <c>PO.</c> prefix) that formulas call —
/// functions Excel never shipped, which the add-in has to supply. Names compare without regard to case.
/// </summary>
public static partial class AddinFunctionCalls
{
    /// <summary>The prefix every add-in worksheet function is registered under.</summary>
    public const string Prefix = "PO.";

    /// <summary>
    /// The add-in functions <paramref name="formulas"/> call, in order of first call, each once, as
    /// first written. Text inside string literals is not a call; a <c>_xludf.</c> prefix (a function
    /// Excel did not know when it saved) is read through.
    /// </summary>
    public static IReadOnlyList<string> Find(IEnumerable<string> formulas)
    {
        var found = new List<string>();
        foreach (var formula in formulas ?? [])
        {
            if (string.IsNullOrEmpty(formula))
                continue;
            foreach (Match m in CallRegex().Matches(StringLiteralRegex().Replace(formula, "\"\"")))
            {
                var name = m.Groups["name"].Value;
                if (!found.Contains(name, StringComparer.OrdinalIgnoreCase))
                    found.Add(name);
            }
        }

        return found;
    }

    // PO.<name>( — not the tail of a longer or dotted name.
    [GeneratedRegex(@"(?<![\w.])(?:_xludf\.)?(?<name>PO\.[A-Za-z_][\w.]*)\s*\(", RegexOptions.IgnoreCase)]
    private static partial Regex CallRegex();

    // An Excel string literal, with "" standing for a quote inside it (NewerThan2016Functions uses it too).
    [GeneratedRegex("\"(?:[^\"]|\"\")*\"")]
    internal static partial Regex StringLiteralRegex();
}
