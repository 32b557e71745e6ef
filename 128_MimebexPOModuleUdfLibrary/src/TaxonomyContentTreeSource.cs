using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.Taxonomy;
using Mimebex.XllExpress.Extensibility.Contracts;

namespace Mimebex.PO.Module.Udf.Library;

/// <summary>
/// Places a host's own catalog on the shared navigation skeleton.
///
/// The skeleton (branches, slugs, parent links, ordering) comes from
/// <see cref="ITaxonomyRepository"/>; this class pins an entry onto it by
/// matching that entry's id against the taxonomy's items of the same kind.
/// </summary>
/// <remarks>
/// <para>
/// <list type="bullet">
/// <item><description>Taxonomy changed. When the repository is also an
/// <see cref="ITaxonomyChangeNotifier"/>, its change notification is relayed as
/// <see cref="TreeChanged"/>. A repository that cannot notify gives no event.
/// </description></item>
/// <item><description>The roots are read per call from
/// <see cref="ITaxonomyRepository.GetRoots"/>.</description></item>
/// <item><description>Placement is logged. Entries without an id, entries the taxonomy
/// places nowhere, and placed items the install does not supply are warned with a
/// bounded list of ids.</description></item>
/// </list>
/// </para>
/// <para>
/// Subclasses supply only what genuinely varies: the <see cref="Kind"/> to take from the
/// taxonomy, and the tree source contract the platform expects.
/// </para>
/// </remarks>
public abstract class TaxonomyContentTreeSource : IContentTreeSource, IContentTreeSourceChanges, IDisposable
{
    /// <summary>
    /// How many ids to name before giving up and saying "and N more", so a log line stays a
    /// line rather than pasting the package's whole catalog into it.
    /// </summary>
    private const int Shown = 20;

    private readonly ITaxonomyRepository _taxonomy;
    private readonly ILogger _logger;
    private readonly ITaxonomyChangeNotifier? _notifier;
    /// <summary>
    /// Kept so Dispose can remove this exact delegate; a fresh lambda there would not match, and
    /// the handler would stay attached.
    /// </summary>
    private readonly EventHandler? _relay;

    /// <summary>
    /// The kind of taxonomy item this tree displays: the function, blueprint, or
    /// lambda catalog.
    /// </summary>
    protected abstract TaxonomyItemKind Kind { get; }

    protected TaxonomyContentTreeSource(
        ITaxonomyRepository taxonomy,
        ILogger? logger = null)
    {
        _taxonomy = taxonomy;
        // With a null-object logger, every warning below can be written without null checks.
        _logger = logger ?? NullLogger.Instance;

        if (taxonomy is ITaxonomyChangeNotifier notifier)
        {
            _notifier = notifier;
            // The relay raises this source's own event with this source as sender, so listeners
            // never see the repository itself.
            _relay = (_, _) => TreeChanged?.Invoke(this, EventArgs.Empty);
            _notifier.TaxonomyChanged += _relay;
        }
    }

    /// <summary>
    /// Releases this tree's subscription to the taxonomy's change notification. Every
    /// concrete source inherits this and releases its own the same way.
    /// </summary>
    public void Dispose()
    {
        if (_notifier != null)
        {
            // _relay is set together with _notifier in the constructor, so it is non-null whenever
            // this branch runs.
            _notifier.TaxonomyChanged -= _relay!;
        }
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    public event EventHandler? TreeChanged;

    /// <summary>
    /// Builds the tree by grouping the catalog's items under their shared taxonomy
    /// slugs.
    ///
    /// <para>
    /// The grouping is a dictionary keyed on slug, and the taxonomy is the table: no
    /// switch, no per-category method. An entry with a missing or unplaced id is a
    /// warned skip, never an exception.
    /// </para>
    /// </summary>
    public IReadOnlyList<ContentTreeNode> BuildTree(IReadOnlyList<ContentTreeEntry> items)
    {
        // Roots are read on every build and never cached, so a changed taxonomy shows up on the
        // next call.
        var roots = _taxonomy.GetRoots();
        var index = BuildIndex(roots);

        // Compares slugs case-insensitively, as the index does, so a bucket is found however the
        // node spells its slug.
        var byNode = new Dictionary<string, List<(ContentTreeEntry Item, int Order)>>(
            StringComparer.OrdinalIgnoreCase);
        var unplaced = new List<string>();
        var unidentified = 0;

        foreach (var item in items)
        {
            // Blank ids are only counted, because there is nothing to name in the log.
            if (string.IsNullOrWhiteSpace(item.Id))
            {
                unidentified++;
                continue;
            }

            // The index lookup ignores case, so "Sum" and "SUM" both find the same placement.
            if (!index.TryGetValue(item.Id, out var placement))
            {
                unplaced.Add(item.Id);
                continue;
            }

            if (!byNode.TryGetValue(placement.Slug, out var bucket))
            {
                bucket = new List<(ContentTreeEntry, int)>();
                byNode[placement.Slug] = bucket;
            }
            bucket.Add((item, placement.Order));
        }

        // Both reports run on every build, so the same warnings repeat each time the tree is
        // rebuilt.
        Report(unplaced, unidentified, items.Count);
        ReportUnfilled(index, items);

        // Roots keep the order GetRoots returns; only children are sorted by Order. Empty roots
        // are dropped, as empty children are in Build.
        return
            roots.Select(root => Build(root, byNode))
                 .Where(node => node.ItemCount > 0)
                 .ToList();
    }

    /// <summary>
    /// Names what the taxonomy places that this install does not supply. The inverse of
    /// <see cref="Report"/>, with the same bound, because a catalog whose taxonomy and
    /// install have drifted apart can name hundreds of ids.
    /// </summary>
    private void ReportUnfilled(
        Dictionary<string, (string Slug, int Order)> index,
        IReadOnlyList<ContentTreeEntry> items)
    {
        // An empty install or taxonomy logs nothing here, rather than listing every placed id as
        // missing.
        if (index.Count == 0 || items.Count == 0)
        {
            return;
        }

        var supplied = items
            .Where(e => !string.IsNullOrWhiteSpace(e.Id))
            .Select(e => e.Id)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Example: the index holds 25 ids and the install supplies 3 of them, so 22 are missing;
        // 20 are named, followed by " (and 2 more)".
        var missing = index.Keys.Where(id => !supplied.Contains(id)).ToList();
        if (missing.Count == 0)
        {
            return;
        }

        _logger.LogWarning(
            "Taxonomy places {Count} of {Total} {Kind} items this install does not have, " +
            "so they are not shown: {Ids}{More}",
            missing.Count, index.Count, Kind,
            string.Join(", ", missing.Take(Shown)),
            missing.Count > Shown ? $" (and {missing.Count - Shown} more)" : string.Empty);
    }

    private void Report(List<string> unplaced, int unidentified, int total)
    {
        if (unidentified > 0)
        {
            _logger.LogWarning(
                "{Count} of {Total} {Kind} entries carry no id and cannot be placed",
                unidentified, total, Kind);
        }

        if (unplaced.Count == 0)
        {
            return;
        }

        _logger.LogWarning(
            "Taxonomy places {Count} of {Total} {Kind} entries nowhere, so they are left " +
            "out of the tree: {Ids}{More}",
            unplaced.Count, total, Kind,
            string.Join(", ", unplaced.Take(Shown)),
            unplaced.Count > Shown ? $" (and {unplaced.Count - Shown} more)" : string.Empty);
    }

    /// <summary>
    /// Indexes every placement of this catalog kind by item id, flattening the
    /// slug to item id overlay into the reverse lookup the build needs. An item at more
    /// than one node keeps the first and the rest are warned, naming the other slug, rather
    /// than thrown on.
    /// </summary>
    private Dictionary<string, (string Slug, int Order)> BuildIndex(IReadOnlyList<TaxonomyNode> roots)
    {
        var index = new Dictionary<string, (string Slug, int Order)>(StringComparer.OrdinalIgnoreCase);
        var conflicts = new List<string>();

        foreach (var node in roots.SelectMany(root => root.DescendantsAndSelf()))
        {
            foreach (var item in node.Items.Where(i => i.Kind == Kind))
            {
                // TryAdd keeps the first placement in root-then-descendant order, so reordering
                // the taxonomy can change which node wins.
                if (!index.TryAdd(item.Id, (node.Slug, item.Order)))
                {
                    conflicts.Add($"{item.Id} (also at {node.Slug})");
                }
            }
        }

        if (conflicts.Count > 0)
        {
            // Only the first Shown conflicts are named, and Count still gives the full number.
            _logger.LogWarning(
                "Taxonomy places {Count} {Kind} items at more than one node; the first " +
                "placement wins: {Ids}",
                conflicts.Count, Kind, string.Join(", ", conflicts.Take(Shown)));
        }

        return index;
    }

    /// <summary>
    /// Converts a taxonomy node into a content tree node, recursively. A child branch
    /// is kept only when something under it serves, so a branch of nothing but
    /// unavailable items is absent rather than a name that opens onto emptiness.
    /// </summary>
    private static ContentTreeNode Build(
        TaxonomyNode node,
        Dictionary<string, List<(ContentTreeEntry Item, int Order)>> byNode)
    {
        var children = new List<ContentTreeNode>();

        // OrderBy is stable, so children with equal Order keep the taxonomy's order.
        foreach (var childNode in node.Children.OrderBy(childList => childList.Order))
        {
            var child = Build(childNode, byNode);
            if (child.ItemCount > 0)
            {
                children.Add(child);
            }
        }

        // Items come after the child branches and are sorted by their placement order.
        if (byNode.TryGetValue(node.Slug, out var items))
        {
            foreach (var (item, _) in items.OrderBy(placed => placed.Order))
            {
                // The "item:" and "node:" prefixes keep an item id and a slug with the same text
                // from colliding as tree ids.
                children.Add(new ContentTreeNode(
                    Id: "item:" + item.Id,
                    Label: item.DisplayLabel,
                    Kind: ContentTreeNodeKind.Item,
                    Children: Array.Empty<ContentTreeNode>(),
                    ItemId: item.Id,
                    Description: null));
            }
        }

        // A blank or whitespace description is passed on as null.
        return new ContentTreeNode(
            Id: "node:" + node.Slug,
            Label: node.Label,
            Kind: ContentTreeNodeKind.Branch,
            Children: children,
            ItemId: null,
            Description: string.IsNullOrWhiteSpace(node.Description) ? null : node.Description);
    }
}
