using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.Taxonomy;

/// <summary>
/// A set of item ids of one taxonomy kind. This is the "selection" handed to
/// <see cref="TaxonomyProjection.CountIn"/> — the same selection underpins both
/// navigation (which nodes have items) and counting (how many). An item holds iff
/// its <see cref="TaxonomyItem.Kind"/> matches and its <see cref="TaxonomyItem.Id"/>
/// is a member.
/// </summary>
/// <param name="Kind">The kind of the selected items.</param>
/// <param name="Ids">The item ids.</param>
public sealed record TaxonomySelection(TaxonomyItemKind Kind, IReadOnlySet<string> Ids)
{
    /// <summary>
    /// Whether the given item is part of this selection (same kind, id in the set).
    /// </summary>
    public bool Holds(TaxonomyItem item) => item.Kind == Kind && Ids.Contains(item.Id);
}

/// <summary>
/// Read-side projections over the taxonomy tree for a selection.
/// </summary>
public static class TaxonomyProjection
{
    /// <summary>
    /// The count of items in the selection among the node's <c>AllItems</c>.
    /// </summary>
    public static int CountIn(TaxonomyNode node, TaxonomySelection selection) =>
        node.AllItems().Count(selection.Holds);

    /// <summary>
    /// Root nodes paired with their counts, in display order; nodes with no
    /// selected items are left out.
    /// </summary>
    public static IReadOnlyList<TaxonomyCount> RootsWithCounts(this ITaxonomyRepository taxonomy, TaxonomySelection selection) =>
        WithCounts(taxonomy.GetRoots(), selection);

    /// <summary>
    /// The child nodes of <paramref name="node"/> paired with their counts, in
    /// display order; nodes with no selected items are left out.
    /// </summary>
    public static IReadOnlyList<TaxonomyCount> ChildrenWithCounts(TaxonomyNode node, TaxonomySelection selection) =>
        WithCounts(node.Children, selection);

    /// <summary>
    /// Every node in the tree whose count for the selection is above zero, in
    /// tree traversal order.
    /// </summary>
    public static IEnumerable<TaxonomyNode> NodesHoldingItems(this ITaxonomyRepository taxonomy, TaxonomySelection selection) =>
        taxonomy.GetRoots()
                .SelectMany(r => r.DescendantsAndSelf())
                .Where(n => CountIn(n, selection) > 0);

    /// <summary>
    /// The ids of the selected items held directly by the given node, ordered by
    /// item order.
    /// </summary>
    public static IReadOnlyList<string> DirectItems(TaxonomyNode node, TaxonomySelection selection) =>
        node.Items
            .Where(selection.Holds)
            .OrderBy(i => i.Order)
            .Select(i => i.Id)
            .ToList();

    /// <summary>
    /// The path from the root down to the node with the given slug, or an empty
    /// list if no such node exists. Matching is case-insensitive.
    /// </summary>
    public static IReadOnlyList<TaxonomyNode> PathTo(this ITaxonomyRepository taxonomy, string slug)
    {
        // A null or empty slug returns an empty path without reading the repository.
        if (string.IsNullOrEmpty(slug))
            return Array.Empty<TaxonomyNode>();

        var path = new List<TaxonomyNode>();
        return Walk(taxonomy.GetRoots(), slug, path) ? path : new List<TaxonomyNode>();
    }

    /// <summary>
    /// The ids of the selected items among the node's <c>AllItems</c>,
    /// de-duplicated case-insensitively, first occurrence kept.
    /// </summary>
    public static IReadOnlyList<string> ItemsIn(TaxonomyNode node, TaxonomySelection selection)
    {
        // Ids differing only in case are listed once, keeping the first spelling seen, so this
        // list can be shorter than CountIn, which counts every held item.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var ids = new List<string>();
        foreach (var item in node.AllItems())
            if (selection.Holds(item) && seen.Add(item.Id))
                ids.Add(item.Id);
        return ids;
    }

    private static bool Walk(IEnumerable<TaxonomyNode> nodes, string slug, List<TaxonomyNode> path)
    {
        foreach (var node in nodes)
        {
            path.Add(node);
            // Depth-first, pre-order: a node's own slug is tested before its children, so when
            // slugs repeat the first match in that order wins.
            if (node.Slug.Equals(slug, StringComparison.OrdinalIgnoreCase) || Walk(node.Children, slug, path))
                return true;
            // Backtrack: the node leaves the path when neither it nor anything below it matched,
            // so on success the path runs from root to match only.
            path.RemoveAt(path.Count - 1);
        }

        return false;
    }

    /// <summary>
    /// Ordering comes before filtering; OrderBy is stable, so nodes with equal Order keep their
    /// input order. Zero-count nodes are dropped only after counting.
    /// </summary>
    private static IReadOnlyList<TaxonomyCount> WithCounts(IEnumerable<TaxonomyNode> nodes, TaxonomySelection selection) =>
        nodes.OrderBy(n => n.Order)
             .Select(n => new TaxonomyCount(n, CountIn(n, selection)))
             .Where(c => c.Count > 0)
             .ToList();
}
