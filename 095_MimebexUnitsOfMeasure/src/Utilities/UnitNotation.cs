using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mimebex.UnitsOfMeasure.Utilities;

/// <summary>
/// Produces alternative spellings of a unit string: known synonyms and typographic forms
/// folded to plain ASCII (middle dot, degree sign and superscript digits).
/// </summary>
public static class UnitNotation
{
    private const string Degree = "°";
    private const char MiddleDot = '·';
    /// <summary>
    /// A character's index equals its digit, so "²" at index 2 folds to '2'.
    /// </summary>
    private const string Superscripts = "⁰¹²³⁴⁵⁶⁷⁸⁹";

    /// <summary>
    /// Lookup ignores case, so "PSIA" also yields "psi".
    /// </summary>
    private static readonly Dictionary<string, string> Synonyms = new(StringComparer.OrdinalIgnoreCase)
    {
        ["psia"] = "psi",
    };

    /// <summary>The degree sign.</summary>
    public static string DegreeSign => Degree;

    /// <summary>
    /// Alternative spellings of <paramref name="unitStr"/>, with synonyms and typographic folding enabled.
    /// </summary>
    /// <param name="unitStr">The unit string.</param>
    /// <returns>The candidate spellings, excluding the input itself.</returns>
    public static IReadOnlyList<string> Candidates(string? unitStr) => Candidates(unitStr, true, true);

    /// <summary>
    /// Alternative spellings of <paramref name="unitStr"/>.
    /// </summary>
    /// <param name="unitStr">The unit string.</param>
    /// <param name="synonyms">Whether known synonyms are included.</param>
    /// <param name="typographic">Whether typographic characters are folded to plain forms.</param>
    /// <returns>The candidate spellings, excluding the input itself.</returns>
    public static IReadOnlyList<string> Candidates(string? unitStr, bool synonyms, bool typographic)
    {
        // Null or empty input yields no candidates.
        if (string.IsNullOrEmpty(unitStr))
        {
            return Array.Empty<string>();
        }

        var candidates = new List<string>(4);
        if (synonyms && Synonyms.TryGetValue(unitStr, out var synonym))
        {
            candidates.Add(synonym);
        }

        // A synonym found above is still returned when no folding applies.
        if (!typographic || !NeedsFolding(unitStr))
        {
            return candidates;
        }

        // A lone degree sign is a unit of its own and is not spelled out.
        if (string.Equals(unitStr, Degree, StringComparison.Ordinal))
        {
            return candidates;
        }

        var hasMiddleDot = unitStr.IndexOf(MiddleDot) >= 0;
        // Plain digits come first, then the caret form: "m²" gives "m2" and then "m^2".
        foreach (var caret in new[] { false, true })
        {
            // '*' is tried only when a middle dot exists; otherwise it would repeat the '.'
            // spelling.
            var products = hasMiddleDot ? new[] { '.', '*' } : new[] { '.' };
            foreach (var product in products)
            {
                var folded = Fold(unitStr, product, caret);
                // Without superscripts the caret pass repeats the first pass, so duplicates are
                // dropped: "N·m" yields just "N.m" and "N*m".
                if (!string.Equals(folded, unitStr, StringComparison.Ordinal)
                    && !candidates.Contains(folded, StringComparer.Ordinal))
                {
                    candidates.Add(folded);
                }
            }
        }

        return candidates;
    }

    private static bool NeedsFolding(string unitStr)
    {
        foreach (var c in unitStr)
        {
            if (c == MiddleDot || c == Degree[0] || Superscripts.IndexOf(c) >= 0)
            {
                return true;
            }
        }

        return false;
    }

    private static string Fold(string unitStr, char product, bool caret)
    {
        var builder = new StringBuilder(unitStr.Length + 4);
        foreach (var c in unitStr)
        {
            if (c == MiddleDot)
            {
                builder.Append(product);
            }
            else if (c == Degree[0])
            {
                // The degree sign expands inside longer strings, e.g. "°C" becomes "degC".
                builder.Append("deg");
            }
            else
            {
                var digit = Superscripts.IndexOf(c);
                if (digit >= 0)
                {
                    if (caret)
                    {
                        builder.Append('^');
                    }

                    builder.Append((char)('0' + digit));
                }
                else
                {
                    builder.Append(c);
                }
            }
        }

        return builder.ToString();
    }
}
