using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mimebex.Excel.Core;

/// <summary>
/// Compares a lambda blueprint's <c>&lt;definedName&gt;</c> declarations against names already
/// defined in the document. Pure decision logic, so every caller reports the same three outcomes.
/// </summary>
public static class LambdaInsertCollision
{
    public enum Kind
    {
        /// <summary>Not defined yet.</summary>
        Missing,

        /// <summary>Defined already with the same formula.</summary>
        SameFormula,

        /// <summary>Defined already with a DIFFERENT formula.</summary>
        DifferentFormula,
    }

    public sealed record Decision(Kind Kind, string Name, string ProposedFormula, string ExistingFormula);

    public static IReadOnlyList<Decision> Evaluate(
        IReadOnlyList<NamedRange> proposed,
        IReadOnlyDictionary<string, string>? existingNames)
    {
        // One decision per proposed NAME: later duplicate declarations in the blueprint are skipped.
        var merged = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (existingNames != null)
        {
            foreach (var kv in existingNames)
                merged[kv.Key] = kv.Value ?? "";
        }

        var decisions = new List<Decision>();
        var emitted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var range in proposed ?? Array.Empty<NamedRange>())
        {
            // Null or blank entries produce no decision. A repeated name keeps only its first
            // declaration.
            if (range == null || string.IsNullOrWhiteSpace(range.Name) || !emitted.Add(range.Name)) continue;

            var proposedFormula = range.RefersTo ?? "";
            if (!merged.TryGetValue(range.Name, out var existing))
            {
                // A missing name carries "" as its existing formula.
                decisions.Add(new Decision(Kind.Missing, range.Name, proposedFormula, ""));
                continue;
            }

            // An existing "" and a proposed "" normalise equal, so that case reads as SameFormula.
            var kind = SameFormula(proposedFormula, existing) ? Kind.SameFormula : Kind.DifferentFormula;
            decisions.Add(new Decision(kind, range.Name, proposedFormula, existing));
        }

        return decisions;
    }

    /// <summary>
    /// Any single differing definition blocks the whole blueprint.
    /// </summary>
    public static bool HasConflict(IReadOnlyList<Decision> decisions) => decisions.Any(d => d.Kind == Kind.DifferentFormula);

    /// <summary>
    /// Install is needed when at least one name is absent, even if others already match.
    /// </summary>
    public static bool NeedsInstall(IReadOnlyList<Decision> decisions) => decisions.Any(d => d.Kind == Kind.Missing);

    /// <summary>
    /// Compares two formulas case-insensitively after stripping known formula prefixes, a leading
    /// '=' and whitespace outside string literals (text inside quotes is kept verbatim).
    /// </summary>
    public static bool SameFormula(string proposed, string existing)
        => string.Equals(Normalized(proposed), Normalized(existing), StringComparison.OrdinalIgnoreCase);

    private static string Normalized(string formula)
    {
        var stripped = Mimebex.Excel.Core.Snapshots.ExcelFormulaPrefixes.Strip(formula ?? "")
            .Trim()
            .TrimStart('=');
        var builder = new StringBuilder(stripped.Length);
        var inVerbatimString = false;

        foreach (var ch in stripped)
        {
            // Each quote toggles the literal state. Excel's doubled quote toggles twice and so
            // stays inside the string.
            if (ch == '"')
                inVerbatimString = !inVerbatimString;

            // Whitespace outside quotes is dropped, so "=LAMBDA(x, x+1)" and "LAMBDA(x,x+1)"
            // compare equal.
            if (inVerbatimString || !char.IsWhiteSpace(ch))
                builder.Append(ch);
        }

        return builder.ToString();
    }
}
