using System.Collections.Generic;
using System.Linq;

namespace Mimebex.Excel.Core;

/// <summary>
/// Pre-insert validation for a blueprint fragment: reports authored worksheets that already exist
/// in the document and blueprint names that are already defined with a different formula.
/// </summary>
public static class BlueprintInsertCollision
{
    /// <summary>
    /// Pure decision: errors for sheets already present, blueprint names already defined
    /// DIFFERENTLY (same lambda, same definition = already converged, not an error).
    /// </summary>
    public static ValidationResult Evaluate(
        IReadOnlyList<string> authoredSheets,
        IReadOnlyDictionary<string, string> proposedNames,
        IReadOnlyCollection<string>? existingSheets,
        IReadOnlyDictionary<string, string>? existingNames)
    {
        var errors = new List<ValidationError>();
        // Sheet and name lookups ignore case, so "Data" collides with an existing "DATA".
        var sheets = new HashSet<string>(existingSheets ?? System.Array.Empty<string>(), System.StringComparer.OrdinalIgnoreCase);
        var names = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        if (existingNames != null)
        {
            foreach (var kv in existingNames)
                names[kv.Key] = kv.Value ?? "";
        }

        // Distinct reports each colliding sheet once even if the blueprint lists it repeatedly.
        // Blank sheet names are never reported.
        foreach (var sheet in (authoredSheets ?? System.Array.Empty<string>()).Distinct(System.StringComparer.OrdinalIgnoreCase))
        {
            if (!string.IsNullOrWhiteSpace(sheet) && sheets.Contains(sheet))
                errors.Add(ValidationError.SheetConflict(sheet));
        }

        var seen = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        foreach (var (name, formula) in proposedNames ?? new Dictionary<string, string>())
        {
            if (string.IsNullOrWhiteSpace(name)) continue;
            // Proposed keys differing only by case are checked once, for whichever the enumeration
            // yields first.
            if (!seen.Add(name)) continue;

            // An unknown name is fine. A known name is an error only when its body differs, so
            // re-inserting an identical lambda passes.
            if (names.TryGetValue(name, out var existing) && !SameLambda(existing, formula))
                errors.Add(ValidationError.NameConflict(name, existing, formula ?? ""));
        }

        return errors.Count == 0 ? ValidationResult.Success : ValidationResult.WithErrors(errors);
    }

    /// <summary>
    /// The existing and proposed definitions have the same body. Compared through
    /// <see cref="LambdaInsertCollision.SameFormula"/>, so whitespace and prefix noise does not read
    /// as a redefinition; a blank proposal never matches.
    /// </summary>
    private static bool SameLambda(string existing, string proposed)
        => !string.IsNullOrWhiteSpace(proposed) && LambdaInsertCollision.SameFormula(proposed, existing ?? "");
}
