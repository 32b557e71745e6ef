/*
 * Builds and queries the workbook search index. Create defines weighted text fields plus
 * lowercased category and tag fields. ToSearchQuery turns an add-in query into an index query,
 * lowercasing the category so it matches the stored value. PassesPostFilters then applies the tag
 * checks, which the index query itself does not carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.AddinSearch.Documents;
using Mimebex.Search.Abstractions;
using Mimebex.Search.Indexing;
using Mimebex.Search.Models;

namespace Mimebex.AddinSearch.Indexes;

internal static class WorkbookSearchIndex
{
    /// <summary>
    /// Creates an index for workbook results. Pass a folder to keep the
    /// index on disk, or <c>null</c> to use in-memory storage.
    /// </summary>
    public static ISearchIndex<WorkbookSearchDocument> Create(Func<string, WorkbookSearchDocument?> resolver, string? folder = null)
    {
        // Title weighs 3.0, tagtext 2.0 and description 1.5, so a term found in a title outranks
        // the same term found in a description.
        return new SearchIndexBuilder<WorkbookSearchDocument>()
            .WithTextField("title", d => d.Title, boost: 3.0f)
            .WithTextField("description", d => d.Description, boost: 1.5f)
            .WithTextField("tagtext", d => string.Join(' ', d.Tags ?? Array.Empty<string>()).Replace('-', ' '), boost: 2.0f)
            .WithKeywordField("category", d => (d.Category ?? "").ToLowerInvariant())
            .WithMultiValueField("tags", d => (d.Tags ?? Array.Empty<string>()).Select(t => t.ToLowerInvariant()))
            .InFolderOrMemory(folder)
            .WithDocumentResolver(resolver)
            .Build();
    }

    public static SearchQuery ToSearchQuery(AddinSearchQuery query)
    {
        // When no category is given the dictionary stays empty, and it is sent as null instead.
        var filters = new Dictionary<string, string>();
        if (!string.IsNullOrWhiteSpace(query.Category))
            filters["category"] = query.Category.ToLowerInvariant();

        // Fuzzy matching needs at least four characters, so "cash" is fuzzy and "npv" is not.
        // Blank text also leaves Fields null rather than limiting the search to the three text
        // fields.
        var useFuzzy = !string.IsNullOrWhiteSpace(query.Text) && query.Text.Length >= 4;

        return new SearchQuery
        {
            Text = query.Text,
            Fields = string.IsNullOrWhiteSpace(query.Text) ? null : new[] { "title", "description", "tagtext" },
            Filters = filters.Count > 0 ? filters : null,
            MaxResults = 1000,
            FuzzyMatch = useFuzzy,
            MinScore = 0.1f
        };
    }

    /// <summary>
    /// Both checks must pass for a hit returned by the index to be kept.
    /// </summary>
    public static bool PassesPostFilters(WorkbookSearchDocument document, AddinSearchQuery query)
        => SearchPostFilters.MatchesTags(document.Tags, query) &&
           SearchPostFilters.FacetlessCatalogPasses(query);
}
