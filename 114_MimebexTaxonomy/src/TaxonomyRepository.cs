using System;
using System.Collections.Generic;

namespace Mimebex.Taxonomy;

/// <summary>
/// How a listener is notified that the taxonomy definition changed. Kept
/// outside the browse-side <see cref="ITaxonomyRepository"/>.
/// </summary>
public interface ITaxonomyChangeNotifier
{
    event EventHandler TaxonomyChanged;
}

/// <summary>
/// Browse-side, read-only view of the taxonomy tree.
/// </summary>
public interface ITaxonomyRepository
{
    /// <summary>
    /// PathTo and NodesHoldingItems search only from these roots, in the order returned here.
    /// </summary>
    IReadOnlyList<TaxonomyNode> GetRoots();
    TaxonomyNode GetBySlug(string slug);

    /// <summary>
    /// The node associated with the given item id.
    /// </summary>
    TaxonomyNode GetByItem(string itemId);
}
