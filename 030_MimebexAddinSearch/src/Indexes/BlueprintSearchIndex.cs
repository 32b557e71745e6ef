using Mimebex.AddinSearch.Documents;
using Mimebex.Search.Abstractions;
using Mimebex.Search.Indexing;
using Mimebex.Search.Models;

namespace Mimebex.AddinSearch.Indexes;

/// <summary>
/// Blueprint search index: id/name text, description, category/tags/requiredFunctions as
/// case-folded keyword sets, and a resolver that maps doc.Id back to its stored document.
/// </summary>
internal static class BlueprintSearchIndex
{
    /// <summary>
    /// Category, tags and required functions are lower-cased at index time, so every filter value
    /// built below must be lower-cased too or it never matches.
    /// </summary>
    public static ISearchIndex<BlueprintSearchDocument> Create(Func<string, BlueprintSearchDocument> resolver, string? folder = null) =>
        new SearchIndexBuilder<BlueprintSearchDocument>()
            .WithTextField("id", d => d.Id, boost: 1.0f)
            .WithTextField("name", d => d.Name, boost: 1.0f)
            .WithTextField("description", d => d.Description, boost: 1.0f)
            .WithKeywordField("category", d => (d.Category ?? "").ToLowerInvariant())
            .WithMultiValueField("tags", d => (d.Tags ?? Array.Empty<string>()).Select(t => t.ToLowerInvariant()))
            .WithMultiValueField("requiredFunctions", d => (d.RequiredFunctions ?? Array.Empty<string>()).Select(f => f.ToLowerInvariant()))
            .InFolderOrMemory(folder)
            .WithDocumentResolver(resolver)
            .Build();

    /// <summary>Translate an <see cref="AddinSearchQuery"/> into the core <see cref="SearchQuery"/>.</summary>
    public static SearchQuery ToSearchQuery(AddinSearchQuery query)
    {
        var filters = new Dictionary<string, string>();
        if (!string.IsNullOrWhiteSpace(query.Category))
            filters["category"] = query.Category.ToLowerInvariant();

        // Fuzzy matching only from five characters of raw text, spaces included; shorter text is
        // matched without fuzziness.
        var hasText = !string.IsNullOrWhiteSpace(query.Text) && query.Text.Length >= 5;
        // Fields stays null for blank text, so only the category filter narrows results.
        return new SearchQuery
        {
            Text = query.Text,
            Fields = string.IsNullOrWhiteSpace(query.Text)
                ? null
                : new[] { "id", "name", "description", "tags" },
            Filters = filters.Count > 0 ? filters : null,
            MaxResults = 1000,
            FuzzyMatch = hasText,
            MinScore = 0.3f,
        };
    }

    /// <summary>
    /// Exact-match queries for each query word against the <c>requiredFunctions</c> keyword
    /// field: a blueprint matches when its required-function set contains the exact function
    /// name. The category filter still applies. One query per word, since the core's
    /// keyword filter takes a single value per field.
    /// </summary>
    public static IEnumerable<SearchQuery> ToFunctionQueries(AddinSearchQuery query)
    {
        // Blank text yields no queries, so no blueprint is found by function name.
        if (string.IsNullOrWhiteSpace(query.Text)) yield break;

        var category = string.IsNullOrWhiteSpace(query.Category) ? null : query.Category.ToLowerInvariant();

        // Splits on spaces, tabs, commas and semicolons, strips quotes and parentheses, then
        // lower-cases; "SUM, (VLOOKUP) sum" gives two queries, sum and vlookup.
        var words = query.Text
            .Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.Trim(new[] { '"', '\'', '(', ')' }).ToLowerInvariant())
            .Where(w => w.Length > 0)
            .Distinct(StringComparer.Ordinal);

        foreach (var word in words)
        {
            // A fresh dictionary per word, since each yielded query keeps its own filters.
            var filters = new Dictionary<string, string>(StringComparer.Ordinal) { ["requiredFunctions"] = word };
            if (category != null) filters["category"] = category;
            yield return new SearchQuery { Filters = filters, MaxResults = 1000 };
        }
    }

    /// <summary>
    /// Tags and facets are checked here after the core search, not as core filters.
    /// </summary>
    public static bool PassesPostFilters(BlueprintSearchDocument document, AddinSearchQuery query) =>
        SearchPostFilters.MatchesTags(document.Tags, query)
        && SearchPostFilters.MatchesFacets(document.Facets, query);
}
