/*
 * Builds the template index and turns an add-in query into a core query over title and
 * description, filtered by lower-cased category. In scoring, the title weighs 3.0 and the
 * description 1.5. Tag matching and facet rejection happen afterwards in PassesPostFilters,
 * because the core query carries neither.
 */
using Mimebex.AddinSearch.Documents;
using Mimebex.Search.Abstractions;
using Mimebex.Search.Indexing;
using Mimebex.Search.Models;

namespace Mimebex.AddinSearch.Indexes;

/// <summary>
/// Template search index: title/description text, category/tags/functions as
/// case-folded keyword sets, and a resolver back onto <see cref="TemplateSearchDocument"/>.
/// </summary>
internal static class TemplateSearchIndex
{
    /// <summary>
    /// A null category, tag list or function list is indexed as an empty string or an empty set
    /// instead of failing on null.
    /// </summary>
    public static ISearchIndex<TemplateSearchDocument> Create(Func<string, TemplateSearchDocument> resolver, string? folder = null) =>
        new SearchIndexBuilder<TemplateSearchDocument>()
            .WithTextField("title", d => d.Title, boost: 3.0f)
            .WithTextField("description", d => d.Description, boost: 1.5f)
            .WithKeywordField("category", d => (d.Category ?? "").ToLowerInvariant())
            .WithMultiValueField("tags", d => (d.Tags ?? Array.Empty<string>()).Select(t => t.ToLowerInvariant()))
            .WithMultiValueField("functions", d => (d.Functions ?? Array.Empty<string>()).Select(f => f.ToLowerInvariant()))
            .InFolderOrMemory(folder)
            .WithDocumentResolver(resolver)
            .Build();

    public static SearchQuery ToSearchQuery(AddinSearchQuery query)
    {
        var filters = new Dictionary<string, string>();
        if (!string.IsNullOrWhiteSpace(query.Category))
            filters["category"] = query.Category.ToLowerInvariant();

        // With four or more characters the search is fuzzy, and results need a score of at least
        // 0.1; "tax" (3) is matched exactly.
        var hasText = !string.IsNullOrWhiteSpace(query.Text) && query.Text.Length >= 4;
        return new SearchQuery
        {
            Text = query.Text,
            Fields = string.IsNullOrWhiteSpace(query.Text) ? null : new[] { "title", "description" },
            Filters = filters.Count > 0 ? filters : null,
            MaxResults = 1000,
            FuzzyMatch = hasText,
            MinScore = 0.1f,
        };
    }

    /// <summary>
    /// Any facet request excludes every template, since templates carry no facets to compare.
    /// </summary>
    public static bool PassesPostFilters(TemplateSearchDocument document, AddinSearchQuery query) =>
        SearchPostFilters.MatchesTags(document.Tags, query)
        && SearchPostFilters.FacetlessCatalogPasses(query);
}
