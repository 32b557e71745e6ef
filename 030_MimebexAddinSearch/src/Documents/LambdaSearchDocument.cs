using System.Collections.Generic;
using Mimebex.Excel.Lambdas.Core;
using Mimebex.Search.Abstractions;

namespace Mimebex.AddinSearch.Documents;

/// <summary>
/// Adapter that exposes a <see cref="LambdaDetail"/>'s catalog metadata as an
/// <see cref="ISearchDocument"/> so the generic search index can find it. The
/// detail still carries the recipe parts needed at install time.
/// </summary>
internal sealed class LambdaSearchDocument : ISearchDocument
{
    /// <summary>
    /// Every property reads from the wrapped detail on each access.
    /// </summary>
    private readonly LambdaDetail _lambda;

    public LambdaSearchDocument(LambdaDetail lambda)
    {
        _lambda = lambda;
    }

    public string Id => _lambda.Listing.Slug;

    public string Name => _lambda.Listing.Title;

    /// <summary>
    /// The description comes from the detail itself. Name, category, tags and facets come from its
    /// listing.
    /// </summary>
    public string Description => _lambda.Description;

    public string Category => _lambda.Listing.Category;

    public IReadOnlyList<string> Tags => _lambda.Listing.Tags;

    public IReadOnlyDictionary<string, string> Facets => _lambda.Listing.Facets;

    /// <summary>The underlying lambda, for the consumer to materialize.</summary>
    public LambdaDetail Lambda => _lambda;
}
