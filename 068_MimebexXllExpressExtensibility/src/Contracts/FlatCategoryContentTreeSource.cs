namespace Mimebex.XllExpress.Extensibility.Contracts;

/// <summary>
/// A helper for the common case of one level of categories between the root
/// and the items: an item with no category goes in an "Uncategorised" branch.
/// </summary>
/// <remarks>
/// Kept abstract so that it states no claim about where the items come from.
/// A concrete source derives from it and supplies its own
/// <see cref="IContentTreeSource"/> plumbing around <see cref="BuildTree"/>.
/// </remarks>
public abstract class FlatCategoryContentTreeSource : IContentTreeSource
{
    /// <summary>
    /// Blank or missing categories share this key and label. Grouping ignores case, so a real
    /// category spelt uncategorised in any casing merges into the same branch. Each branch label
    /// takes the casing of the first entry seen in its group.
    /// </summary>
    private const string Uncategorised = "Uncategorised";

    /// <summary>
    /// Groups the entries by category, putting each group in its own branch
    /// and using the category name as the branch's label.
    /// </summary>
    /// <remarks>
    /// This returns the branches themselves rather than wrapping them in a
    /// single root.
    /// </remarks>
    public IReadOnlyList<ContentTreeNode> BuildTree(IReadOnlyList<ContentTreeEntry> items) =>
        items.Count == 0
            ? Array.Empty<ContentTreeNode>()
            : items
                .GroupBy(f => string.IsNullOrWhiteSpace(f.Category) ? Uncategorised : f.Category!, StringComparer.OrdinalIgnoreCase)
                .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                .Select(group => new ContentTreeNode(
                    Id: $"category:{group.Key}",
                    Label: group.Key,
                    Kind: ContentTreeNodeKind.Branch,
                    Children: group.OrderBy(f => f.Id, StringComparer.OrdinalIgnoreCase).Select(Leaf).ToList()))
                .ToList();

    /// <summary>
    /// The item: and category: prefixes keep leaf and branch ids apart, while ItemId keeps the raw
    /// id: the entry SUM becomes item:SUM. Entries with equal ids are not merged, so each becomes
    /// its own leaf with the same Id.
    /// </summary>
    private static ContentTreeNode Leaf(ContentTreeEntry entry) =>
        new(
            Id: $"item:{entry.Id}",
            Label: entry.DisplayLabel,
            Kind: ContentTreeNodeKind.Item,
            Children: Array.Empty<ContentTreeNode>(),
            ItemId: entry.Id);
}
