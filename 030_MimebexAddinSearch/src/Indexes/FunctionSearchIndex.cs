using Mimebex.AddinSearch.Documents;
using Mimebex.Search.Abstractions;
using Mimebex.Search.Indexing;
using Mimebex.Search.Models;

namespace Mimebex.AddinSearch.Indexes;

/// <summary>
/// Function search index: the <c>nameTokens</c> field is boosted over the exact name
/// and free text, and a resolver maps the document back to the stored <see cref="FunctionSearchDocument"/>.
/// </summary>
internal static class FunctionSearchIndex
{
    /// <summary>
    /// The tokenized name outranks the exact name (boost 3 against 2), and category and tag text
    /// score below free text at 0.8. Category and tags are also kept as lower-cased keyword fields
    /// for filtering.
    /// </summary>
    public static ISearchIndex<FunctionSearchDocument> Create(Func<string, FunctionSearchDocument> resolver, string? folder = null) =>
        new SearchIndexBuilder<FunctionSearchDocument>()
            .WithTextField("name", d => d.NameTokens, boost: 3.0f)
            .WithTextField("name_exact", d => d.Name, boost: 2.0f)
            .WithTextField("description", d => d.Description, boost: 1.5f)
            .WithTextField("parameters", d => d.ParameterText, boost: 1.0f)
            .WithTextField("category_text", d => d.CategoryTokens, boost: 0.8f)
            .WithTextField("tags_text", d => d.TagText, boost: 0.8f)
            .WithKeywordField("category", d => (d.Category ?? "").ToLowerInvariant())
            .WithMultiValueField("tags", d => (d.Tags ?? Array.Empty<string>()).Select(t => t.ToLowerInvariant()))
            .InFolderOrMemory(folder)
            .WithDocumentResolver(resolver)
            .Build();

    /// <summary>Translate an <see cref="AddinSearchQuery"/> into the core <see cref="SearchQuery"/>.</summary>
    public static SearchQuery ToSearchQuery(AddinSearchQuery query)
    {
        // Only category is a core filter; tags and facets are left to PassesPostFilters.
        var filters = new Dictionary<string, string>();
        if (!string.IsNullOrWhiteSpace(query.Category))
            filters["category"] = query.Category.ToLowerInvariant();

        // Fuzzy from four characters of raw text; "SUM " already counts as four.
        var hasText = !string.IsNullOrWhiteSpace(query.Text) && query.Text.Length >= 4;
        return new SearchQuery
        {
            Text = query.Text,
            Fields = string.IsNullOrWhiteSpace(query.Text)
                ? null
                : new[] { "name", "name_exact", "description", "parameters", "category_text", "tags_text" },
            Filters = filters.Count > 0 ? filters : null,
            MaxResults = 1000,
            FuzzyMatch = hasText,
            MinScore = 0.1f,
        };
    }

    /// <summary>
    /// Tag and facet filtering is applied as a post-filter rather than a core keyword filter.
    /// </summary>
    public static bool PassesPostFilters(FunctionSearchDocument document, AddinSearchQuery query) =>
        SearchPostFilters.MatchesTags(document.Tags, query)
        && SearchPostFilters.MatchesFacets(document.Facets, query);
}
