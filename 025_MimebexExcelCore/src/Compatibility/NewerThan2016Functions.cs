using System.Text.RegularExpressions;
using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Excel.Core.Compatibility;

/// <summary>
/// The newer (post-2016) Excel functions — the ones <see cref="RunningExcelFunctions"/> probes for —
/// that formulas call, and the words the UI shows about them. Names compare without regard to case.
/// </summary>
public static partial class NewerThan2016Functions
{
    private static readonly HashSet<string> Names = new(RunningExcelFunctions.Probed, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The newer functions that <paramref name="formulas"/> call, in order of first call, each once,
    /// spelled as in <see cref="RunningExcelFunctions.Probed"/>. Text inside string literals is not a call;
    /// the file-format prefixes (<c>_xlfn.</c>, <c>_xlfn._xlws.</c>) are read through.
    /// </summary>
    public static IReadOnlyList<string> Find(IEnumerable<string> formulas)
    {
        var found = new List<string>();
        foreach (var formula in formulas ?? [])
        {
            if (string.IsNullOrEmpty(formula))
                continue;
            foreach (Match m in CallRegex().Matches(AddinFunctionCalls.StringLiteralRegex().Replace(formula, "\"\"")))
            {
                var name = ExcelFormulaPrefixes.Strip(m.Groups["name"].Value);
                if (Names.TryGetValue(name, out var known) && !found.Contains(known))
                    found.Add(known);
            }
        }

        return found;
    }

    /// <summary>The short label for how new Excel must be; empty when no newer function is called.</summary>
    public static string LabelFor(IReadOnlyList<string> functions) =>
        functions is { Count: > 0 } ? "Excel 365" : string.Empty;

    /// <summary>The longer explanation naming the newer functions; empty when there are none.</summary>
    public static string Sentence(IReadOnlyList<string> functions) =>
        functions is { Count: > 0 }
            ? $"Uses {Join(functions)}, which Excel 2016 and earlier do not have; it needs Excel 365."
            : string.Empty;

    /// <summary>The short refusal for a running Excel that lacks some of <paramref name="needed"/>.</summary>
    public static string Incompatible(IReadOnlyList<string> needed) =>
        $"This Excel cannot calculate {Join(needed)}.";

    /// <summary>The longer refusal: which of the <paramref name="needed"/> functions this Excel lacks.</summary>
    public static string Refusal(IReadOnlyList<string> needed, IReadOnlyList<string> missing) =>
        $"This Excel does not have {Join(missing)}; the formulas call {Join(needed)}, which need Excel 365.";

    // "A", "A and B", "A, B and C".
    private static string Join(IReadOnlyList<string> names) => names.Count switch
    {
        0 => string.Empty,
        1 => names[0],
        _ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1],
    };

    // A name directly followed by '(' — not the tail of a longer or dotted name.
    [GeneratedRegex(@"(?<![\w.])(?<name>[A-Za-z_][\w.]*)\s*\(")]
    private static partial Regex CallRegex();
}
