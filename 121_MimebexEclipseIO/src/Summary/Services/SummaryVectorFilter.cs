#region using directives

using System.Text.RegularExpressions;

#endregion

namespace Mimebex.Eclipse.IO.Summary.Services;

/// <summary>
/// A user supplied vector selector for reducing a summary file (.SMSPEC/.UNSMRY) to the
/// vectors of interest.
///
/// A filter is a comma separated list of selections. Matching is case insensitive.
///
/// 	FilterList := expression [',' expression]*
/// 	expression := term | item ':' identifier [':' num]
///
/// A bare term without wildcards matches any vector whose item code or user identifier
/// contains it. A bare term with a wildcard (? matches a single character, * matches any run
/// of characters) must match the whole item code or user identifier. In an item:identifier
/// selection each part must match exactly or by wildcard, an empty part matches anything, and
/// a numeric third part pins the vector index.
///
/// e.g. time, gop:p*, rp:*:1, wwct:prod01:2
/// </summary>
public sealed class SummaryVectorFilter
{
    #region fields

    const string Placeholder = ":+:+:+:+";

    readonly List<Func<string, string, int?, bool>> _matchers;

    #endregion

    #region constructor(s)

    private SummaryVectorFilter(IReadOnlyList<string> terms)
    {
        Terms = terms;
        // There is one matcher for each term, in the same order.
        _matchers = [.. terms.Select(Matcher)];
    }

    #endregion

    #region property/ies

    /// <summary>
    /// The normalised selections which make up the filter.
    /// </summary>
    public IReadOnlyList<string> Terms { get; }

    #endregion

    #region method(s)

    /// <summary>
    /// Parses a filter string — a filter without any selection yields null. The gridDimensions
    /// are passed on for rewriting cell selections.
    /// </summary>
    public static SummaryVectorFilter Parse(string filter, IReadOnlyList<int>? gridDimensions = null)
    {
        // Upper casing comes before Distinct, so selections that differ only in case count once. A
        // filter of only commas or blanks yields no terms.
        List<string> terms = [.. SummaryBlockAddress.RewriteKeys(filter, gridDimensions)
        .Split([','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(t => t.ToUpperInvariant())
        .Distinct()];

        return terms.Count > 0
        ? new SummaryVectorFilter(terms)
        : null;
    }

    /// <summary>
    /// Checks whether a summary vector with an item code, user identifier and item index (num)
    /// meets any selection of the filter.
    /// </summary>
    public bool Matches(string name, string identifier, int? num = null)
    {
        // A null name or identifier is treated as empty.
        name = name?.Trim() ?? string.Empty;
        identifier = identifier?.Trim() ?? string.Empty;

        return _matchers.Any(m => m(name, identifier, num));
    }

    /// <summary>
    /// Gets up to count distinct item codes, user identifiers or code:identifier pairs which
    /// come closest to the filter's selections, nearest first. Time vectors are never
    /// suggested. An empty result means nothing was close enough.
    /// </summary>
    public IReadOnlyList<string> Closest(IEnumerable<(string Name, string Identifier)> vectors, int count = 5)
    {
        // The identifier goes through Identifier, so the placeholder counts as no identifier.
        // Blank codes and time vectors are dropped.
        List<(string Code, string Identifier)> distinct = [.. vectors
        .Select(v => (Code: v.Name?.Trim().ToUpperInvariant() ?? string.Empty, Identifier: Identifier(v.Identifier)))
        .Where(v => v.Code.Length > 0 && !TimeLike.Contains(v.Code))
        .Distinct()];

        Dictionary<string, int> suggestions = [];

        foreach (string term in Terms)
        {
            // A bare term is compared with both item codes and user identifiers, whereas a
            // code:identifier term is only compared with code:identifier pairs.
            bool mixed = term.Contains(':');
            // Only code:identifier is compared, so WWCT:PROD01:2 is judged as WWCT:PROD01.
            string core = Core(mixed ? string.Join(":", term.Split(':').Take(2)) : term);

            // Terms made only of wildcards, e.g. * or *:*, leave nothing to compare and are
            // skipped.
            if (core.Length == 0 || core == ":")
            {
                continue;
            }

            IEnumerable<string> candidates = mixed
            ? distinct.Select(v => v.Identifier.Length == 0 ? v.Code : $"{v.Code}:{v.Identifier}")
            : distinct.Select(v => v.Code).Concat(distinct.Select(v => v.Identifier)).Where(c => c.Length > 0);

            // At least two edits, or one per four characters of the term, are tolerated.
            int limit = Math.Max(2, (core.Length + 3) / 4);

            foreach (string candidate in candidates.Distinct())
            {
                int d = Distance(core, candidate);

                // A candidate keeps the smallest distance found over all terms.
                if (d <= limit && (!suggestions.TryGetValue(candidate, out int best) || d < best))
                {
                    suggestions[candidate] = d;
                }
            }
        }

        return [.. suggestions
        .OrderBy(s => s.Value)
        .ThenBy(s => s.Key, StringComparer.Ordinal)
        .Take(count)
        .Select(s => s.Key)];
    }

    static Func<string, string, int?, bool> Matcher(string term)
    {
        if (term.Contains(':'))
        {
            // The limit of three keeps any further colons inside the third part.
            string[] parts = term.Split(':', 3);
            Func<string, bool> name = Part(parts[0]);
            Func<string, bool> identifier = Part(parts.Length > 1 ? parts[1] : string.Empty);
            // A third part that is not an integer pins nothing. When an index is pinned, a vector
            // whose num is null never matches.
            int? pinned = parts.Length > 2 && int.TryParse(parts[2], out int n) ? n : null;

            return (nm, id, num) => name(nm)
            && identifier(Identifier(id))
            && (pinned == null || num == pinned);
        }

        if (IsWildcard(term))
        {
            Regex wild = Wildcard(term);
            return (nm, id, _) => IsMatch(wild, nm) || IsMatch(wild, Identifier(id));
        }

        // Without wildcards a term matches any substring of the code or identifier.
        return (nm, id, _) => nm.Contains(term, StringComparison.OrdinalIgnoreCase)
        || Identifier(id).Contains(term, StringComparison.OrdinalIgnoreCase);
    }

    static Func<string, bool> Part(string part)
    {
        if (part.Length == 0)
        {
            // An empty part also matches an empty value.
            return _ => true;
        }

        if (IsWildcard(part))
        {
            Regex wild = Wildcard(part);
            return v => IsMatch(wild, v);
        }

        return v => string.Equals(v, part, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The vectors user identifier as the filter compares it — a placeholder (:+:+:+:+) counts
    /// as no identifier at all.
    /// </summary>
    static string Identifier(string identifier)
    => (identifier?.Trim() ?? string.Empty) is var id && !string.Equals(id, Placeholder, StringComparison.Ordinal)
    ? id.ToUpperInvariant()
    : string.Empty;

    static bool IsWildcard(string term) => term.IndexOfAny(['*', '?']) >= 0;

    static Regex Wildcard(string term)
    {
        // Runs of * collapse to one before escaping, so no two .* sit side by side; the escaped \*
        // and \? then become .* and ., e.g. WO**P? gives ^WO.*P.$.
        string pattern = "^" + Regex.Escape(Regex.Replace(term, @"\*+", "*"))
        .Replace(@"\*", ".*").Replace(@"\?", ".") + "$";

        return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, MatchTimeout);
    }

    static bool IsMatch(Regex pattern, string value)
    {
        try
        {
            // An empty value never matches, not even *, so the selection RPR:* leaves out vectors
            // without an identifier while RPR: keeps them. A timed out match counts as no match.
            return value.Length > 0 && pattern.IsMatch(value);
        }
        catch (RegexMatchTimeoutException)
        {
            return false;
        }
    }

    /// <summary>
    /// A search term without its wildcards — e.g. WOOP from WO*OP? — so it may be judged
    /// against candidate vector names and identifiers.
    /// </summary>
    static string Core(string term)
    => term.Replace("*", string.Empty).Replace("?", string.Empty);

    /// <summary>
    /// Levenshtein distance between two strings.
    /// </summary>
    static int Distance(string a, string b)
    {
        // Only two rows are kept and swapped, so memory grows with b alone. When a is empty, the
        // result is b.Length.
        int[] row = new int[b.Length + 1], next = new int[b.Length + 1];

        for (int j = 0; j <= b.Length; j++)
        {
            row[j] = j;
        }

        for (int i = 1; i <= a.Length; i++)
        {
            next[0] = i;

            for (int j = 1; j <= b.Length; j++)
            {
                int cost = a[i - 1] == b[j - 1] ? 0 : 1;

                next[j] = Math.Min(Math.Min(next[j - 1] + 1, row[j] + 1), row[j - 1] + cost);
            }

            (row, next) = (next, row);
        }

        return row[b.Length];
    }

    #endregion

    #region field(s)

    // Time vectors, which are never suggested.
    static readonly HashSet<string> TimeLike = new(StringComparer.OrdinalIgnoreCase) { "TIME", "YEARS", "DAYS", "DAY", "MONTH", "YEAR" };

    /// <summary>
    /// A ceiling on wildcard matching — user supplied so the worst case cost should stay bounded.
    /// </summary>
    static readonly TimeSpan MatchTimeout = TimeSpan.FromMilliseconds(100);

    #endregion
}
