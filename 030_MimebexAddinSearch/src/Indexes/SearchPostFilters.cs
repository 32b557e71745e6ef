using Mimebex.AddinSearch.Documents;

namespace Mimebex.AddinSearch.Indexes;

/// <summary>
/// Shared facet/tag post-filters reused across index kinds. These helpers pass results
/// through when the query carries nothing to match against.
/// </summary>
internal static class SearchPostFilters
{
    /// <summary>
    /// Returns true when every requested tag (case-insensitive) is present on the document's tag set.
    /// Empty or null <see cref="AddinSearchQuery.Tags"/> always passes.
    /// </summary>
    public static bool MatchesTags(
        IReadOnlyList<string> documentTags,
        AddinSearchQuery query)
    {
        // A null or empty tag request lets every document through.
        if (query.Tags is not { Count: > 0 }) return true;

        // Every requested tag must be on the document; repeated tags in the request change
        // nothing.
        return query.Tags.All(tag =>
            documentTags.Any(t => t.Equals(tag, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Returns true when every requested facet (case-insensitive key, case-insensitive value)
    /// matches the document's facet collection. Empty or null <see cref="AddinSearchQuery.Facets"/> always passes.
    /// </summary>
    public static bool MatchesFacets(
        IReadOnlyDictionary<string, string> documentFacets,
        AddinSearchQuery query)
    {
        if (query.Facets is not { Count: > 0 }) return true;

        // A facet passes when the first key matching without case has a value equal without case;
        // {Region: eu} matches a document's {region: EU}. A missing key fails, since the default
        // pair has a null Key.
        return query.Facets.All(f =>
            documentFacets.FirstOrDefault(d =>
                d.Key.Equals(f.Key, StringComparison.OrdinalIgnoreCase)).Key is not null
            && string.Equals(
                documentFacets.FirstOrDefault(d =>
                    d.Key.Equals(f.Key, StringComparison.OrdinalIgnoreCase)).Value,
                f.Value,
                StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// For catalogs that never carry facets (skills, templates), a facet filter can never be
    /// satisfied, so the document is excluded when any facets were requested.
    /// </summary>
    public static bool FacetlessCatalogPasses(AddinSearchQuery query) =>
        query.Facets is not { Count: > 0 };
}
