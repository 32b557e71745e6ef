using Mimebex.AddinSearch.Documents;
using Mimebex.Search.Abstractions;
using Mimebex.Search.Indexing;
using Mimebex.Search.Models;

namespace Mimebex.AddinSearch.Indexes;

/// <summary>
/// Doc-chunk index: title/description analyzed matching, with a resolver that maps doc.Id
/// back to its stored document.
/// </summary>
internal static class DocSearchIndex
{
    /// <summary>
    /// Category is lower-cased at index time but doc_type is stored as given, so a docTypeFilter
    /// must match its exact case.
    /// </summary>
    public static ISearchIndex<DocSearchDocument> Create(Func<string, DocSearchDocument> resolver, string? folder = null) =>
        new SearchIndexBuilder<DocSearchDocument>()
            .WithTextField("title", d => d.Title, boost: 3.0f)
            .WithTextField("description", d => d.Description, boost: 1.5f)
            .WithKeywordField("category", d => (d.Category ?? "").ToLowerInvariant())
            .WithKeywordField("doc_type", d => d.DocType)
            .InFolderOrMemory(folder)
            .WithDocumentResolver(resolver)
            .Build();

    /// <summary>
    /// Build a core <see cref="SearchQuery"/> for doc chunks. An optional <paramref name="docTypeFilter"/>
    /// pins results to one document type.
    /// </summary>
    public static SearchQuery ToSearchQuery(AddinSearchQuery query, string? docTypeFilter = null)
    {
        var filters = new Dictionary<string, string>();
        if (!string.IsNullOrWhiteSpace(query.Category))
            filters["category"] = query.Category.ToLowerInvariant();
        // Null skips the doc_type filter; an empty or blank string is still applied as a filter
        // value.
        if (docTypeFilter != null)
            filters["doc_type"] = docTypeFilter;

        // Fuzzy from four characters, with a lower MinScore than blueprints and lambdas.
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
}
