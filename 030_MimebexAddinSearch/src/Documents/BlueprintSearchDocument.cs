using System.Collections.Generic;
using Mimebex.Excel.Blueprints.Core;
using Mimebex.Search.Abstractions;

namespace Mimebex.AddinSearch.Documents;

/// <summary>
/// Adapter that exposes a <see cref="BlueprintDetail"/>'s catalog metadata as an
/// <see cref="ISearchDocument"/> so the generic search index can find it. The
/// detail still carries the full body markdown / shape / artifacts at install
/// time; only the search-relevant fields are surfaced here.
/// </summary>
internal sealed class BlueprintSearchDocument : ISearchDocument
{
    /// <summary>
    /// Every property reads from the wrapped detail on each access; nothing is cached here.
    /// </summary>
    private readonly BlueprintDetail _blueprint;

    public BlueprintSearchDocument(BlueprintDetail blueprint)
    {
        _blueprint = blueprint;
    }

    /// <summary>
    /// The listing slug serves as the document id.
    /// </summary>
    public string Id => _blueprint.Listing.Slug;

    public string Name => _blueprint.Listing.Title;

    public string Description => _blueprint.DisplayDescription;

    public string Category => _blueprint.Listing.Category;

    public IReadOnlyList<string> Tags => _blueprint.Listing.Tags;

    public IReadOnlyDictionary<string, string> Facets => _blueprint.Listing.Facets;

    /// <summary>
    /// Required functions come from the blueprint's shape, while the other fields come from its
    /// listing.
    /// </summary>
    public IReadOnlyList<string> RequiredFunctions => _blueprint.Shape.Functions;

    /// <summary>The underlying blueprint, for the consumer to materialize.</summary>
    public BlueprintDetail Blueprint => _blueprint;
}
