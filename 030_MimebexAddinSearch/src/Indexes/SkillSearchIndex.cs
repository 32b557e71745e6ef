/*
 * Builds the skill index and maps an add-in query onto it, using the query's category as a filter
 * on the lower-cased hub keyword. Tags are checked case-insensitively after the core search.
 * Skills have no facets, so the post-filter drops every skill whenever a query asks for facets.
 */
using Mimebex.AddinSearch.Documents;
using Mimebex.Search.Abstractions;
using Mimebex.Search.Indexing;
using Mimebex.Search.Models;

namespace Mimebex.AddinSearch.Indexes;

/// <summary>
/// Skill search index: name/description text, hub and tags as case-folded keyword sets, and a
/// resolver mapping the document back to the stored <see cref="SkillSearchDocument"/>.
/// </summary>
internal static class SkillSearchIndex
{
    public static ISearchIndex<SkillSearchDocument> Create(Func<string, SkillSearchDocument> resolver, string? folder = null) =>
        new SearchIndexBuilder<SkillSearchDocument>()
            .WithTextField("name", d => d.Name, boost: 3.0f)
            .WithTextField("description", d => d.Description, boost: 1.5f)
            .WithKeywordField("hub", d => (d.Hub ?? "").ToLowerInvariant())
            .WithMultiValueField("tags", d => (d.Tags ?? Array.Empty<string>()).Select(t => t.ToLowerInvariant()))
            .InFolderOrMemory(folder)
            .WithDocumentResolver(resolver)
            .Build();

    public static SearchQuery ToSearchQuery(AddinSearchQuery query)
    {
        var filters = new Dictionary<string, string>();
        // The query's category becomes the hub filter, lower-cased to equal the lower-cased values
        // that Create stores.
        if (!string.IsNullOrWhiteSpace(query.Category))
            filters["hub"] = query.Category.ToLowerInvariant();

        // Four characters turn on fuzzy matching, one fewer than the lambda and blueprint indexes
        // need: "find" is fuzzy, "map" is not.
        var hasText = !string.IsNullOrWhiteSpace(query.Text) && query.Text.Length >= 4;
        return new SearchQuery
        {
            Text = query.Text,
            Fields = string.IsNullOrWhiteSpace(query.Text) ? null : new[] { "name", "description" },
            Filters = filters.Count > 0 ? filters : null,
            MaxResults = 1000,
            FuzzyMatch = hasText,
            MinScore = 0.1f,
        };
    }

    /// <summary>
    /// Any requested facet fails FacetlessCatalogPasses, so a facet query returns no skills even
    /// when the tags match.
    /// </summary>
    public static bool PassesPostFilters(SkillSearchDocument document, AddinSearchQuery query) =>
        SearchPostFilters.MatchesTags(document.Tags, query)
        && SearchPostFilters.FacetlessCatalogPasses(query);
}
