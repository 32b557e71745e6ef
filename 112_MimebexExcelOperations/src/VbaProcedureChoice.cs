namespace Mimebex.Excel.Operations;

/// <summary>Picks which VBA procedure a request names. Kept apart from the COM reader so the choice is testable without Excel.</summary>
public static class VbaProcedureChoice
{
    /// <summary>Chooses the kind to return from the kinds a set of code found under one name. A request that names a kind gets that kind or nothing; a request that did not chooses the only kind present, or refuses the name as ambiguous when the kinds differ.</summary>
    public static bool TryChoose(IReadOnlyList<string> present, string kind, out string chosen, out string error)
    {
        // Every failure path leaves chosen null, so callers can test it without reading error.
        chosen = null;
        if (present == null || present.Count == 0)
        {
            error = "not found";
            return false;
        }
        if (string.IsNullOrWhiteSpace(kind))
        {
            if (present.Count == 1)
            {
                chosen = present[0];
                error = null;
                return true;
            }
            // Duplicates count as different kinds here. Two procedures found as Sub, Sub are
            // refused as "more than one kind: Sub, Sub" unless the caller names the kind.
            error = "more than one kind: " + string.Join(", ", present);
            return false;
        }
        // Case and surrounding blanks in the request are ignored, so " get " picks "Get". When a
        // kind is listed twice, the first one wins.
        string wanted = present.FirstOrDefault(p => string.Equals(p, kind.Trim(), StringComparison.OrdinalIgnoreCase));
        if (wanted == null)
        {
            error = "no " + kind.Trim() + ": " + string.Join(", ", present);
            return false;
        }
        chosen = wanted;
        error = null;
        return true;
    }
}
