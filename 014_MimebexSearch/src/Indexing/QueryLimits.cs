namespace Mimebex.Search.Indexing;

/// <summary>
/// Internal guards that keep query building cheap against very long user input.
/// </summary>
internal static class QueryLimits
{
    /// <summary>
    /// Maximum query text length (chars) used for matching. Anything longer is
    /// trimmed back to the last whole word within this bound.
    /// </summary>
    public const int MaxQueryTextLength = 200;

    /// <summary>
    /// Maximum number of words that get fuzzy expansion; the rest only
    /// contribute exact and prefix terms, bounding per-query term expansion.
    /// </summary>
    public const int MaxFuzzyTerms = 6;

    /// <summary>
    /// Returns the text cut back to a whole word within
    /// <see cref="MaxQueryTextLength"/> characters (or the text itself when
    /// already short enough).
    /// </summary>
    public static string? BoundText(string? text)
    {
        // Short or null text is returned as the same instance, which Search relies on to skip
        // copying the query.
        if (text == null || text.Length <= MaxQueryTextLength)
            return text;

        var head = text[..MaxQueryTextLength];
        // A space right after the cut means the head already ends on a whole word.
        if (text[MaxQueryTextLength] == ' ') // boundary falls on a word end already
            return head;

        var lastWord = head.LastIndexOf(' ');
        // Without a space after the first character the hard 200-character cut is kept; e.g. 250
        // chars whose last space before 200 is at 180 yields 180 chars.
        return lastWord > 0 ? head[..lastWord] : head;
    }
}
