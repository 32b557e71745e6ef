/*
 * Builds the search index for named lambdas and turns an add-in query into the core query for it.
 * Create fixes the field names that ToSearchQuery targets and filters on. Category values are
 * lower-cased on both sides, so the keyword filter compares equal. Results then go through
 * PassesPostFilters, which applies the tag and facet checks that the core query does not carry.
 */
using Mimebex.AddinSearch.Documents;
using Mimebex.Search.Abstractions;
using Mimebex.Search.Indexing;
using Mimebex.Search.Models;

namespace Mimebex.AddinSearch.Indexes;

/// <summary>
/// Named-lambda search index: id/name/description text, category/tags as keyword sets, and a
/// resolver that maps the document back to the stored <see cref="LambdaSearchDocument"/>.
/// </summary>
internal static class LambdaSearchIndex
{
    /// <summary>
    /// Id, name and description are scored with equal weight. Tags are indexed lower-cased, but
    /// ToSearchQuery does not use them; the post-filter matches them instead.
    /// </summary>
    public static ISearchIndex<LambdaSearchDocument> Create(Func<string, LambdaSearchDocument> resolver, string? folder = null) =>
        new SearchIndexBuilder<LambdaSearchDocument>()
            .WithTextField("id", d => d.Id, boost: 1.0f)
            .WithTextField("name", d => d.Name, boost: 1.0f)
            .WithTextField("description", d => d.Description, boost: 1.0f)
            .WithKeywordField("category", d => (d.Category ?? "").ToLowerInvariant())
            .WithMultiValueField("tags", d => (d.Tags ?? Array.Empty<string>()).Select(t => t.ToLowerInvariant()))
            .InFolderOrMemory(folder)
            .WithDocumentResolver(resolver)
            .Build();

    /// <summary>Translate an <see cref="AddinSearchQuery"/> into the core <see cref="SearchQuery"/>.</summary>
    public static SearchQuery ToSearchQuery(AddinSearchQuery query)
    {
        var filters = new Dictionary<string, string>();
        if (!string.IsNullOrWhiteSpace(query.Category))
            filters["category"] = query.Category.ToLowerInvariant();

        // Fuzzy matching needs at least five characters: "sum" (3) stays exact, while "filter" (6)
        // is fuzzy. Whitespace-only text fails the first test, so "      " is neither fuzzy nor
        // limited to fields.
        var hasText = !string.IsNullOrWhiteSpace(query.Text) && query.Text.Length >= 5;
        return new SearchQuery
        {
            Text = query.Text,
            Fields = string.IsNullOrWhiteSpace(query.Text)
                ? null
                : new[] { "id", "name", "description" },
            Filters = filters.Count > 0 ? filters : null,
            MaxResults = 1000,
            FuzzyMatch = hasText,
            MinScore = 0.3f,
        };
    }

    /// <summary>
    /// Both checks must pass, and a query with no tags and no facets keeps every document.
    /// </summary>
    public static bool PassesPostFilters(LambdaSearchDocument document, AddinSearchQuery query) =>
        SearchPostFilters.MatchesTags(document.Tags, query)
        && SearchPostFilters.MatchesFacets(document.Facets, query);
}
