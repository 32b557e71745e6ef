using Microsoft.Extensions.Logging;
using Mimebex.Taxonomy;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.PO.Content.Services;

/// <summary>
/// Taxonomy content, kept fresh by downloading. The embedded tree is served immediately; when
/// a downloaded copy lands it is swapped in through the snapshot source's atomic
/// rebuild-and-republish step.
/// </summary>
public sealed class TaxonomySourceManager
    : SnapshotSourceManager<TaxonomyNode, TaxonomySourceManager.Snapshot>, ITaxonomyRepository, ITaxonomyChangeNotifier
{
    private readonly CachedV2TaxonomySource _cache;

    /// <summary>
    /// The embedded roots are indexed in the base call before this body runs, hence the inline null
    /// check there.
    /// </summary>
    public TaxonomySourceManager(
        CachedV2TaxonomySource cache,
        ITaxonomyRepository embedded,
        ILogger<TaxonomySourceManager> logger)
        : base(Snapshot.From((embedded ?? throw new ArgumentNullException(nameof(embedded))).GetRoots()), logger)
    {
        ArgumentNullException.ThrowIfNull(cache);
        _cache = cache;

        _cache.CacheUpdated += (_, _) => ReloadFromDownload("a download landed");
    }

    /// <inheritdoc />
    public event EventHandler? TaxonomyChanged;

    /// <summary>True once a downloaded taxonomy is being served.</summary>
    public bool UsingDownloadedTaxonomy => ServingDownloaded;

    protected override string ContentNoun => "taxonomy";

    protected override Task<IReadOnlyList<TaxonomyNode>> ReadCacheAsync()
        => _cache.GetAllAsync();

    protected override Snapshot BuildSnapshot(IReadOnlyList<TaxonomyNode> items) => Snapshot.From(items);

    /// <summary>
    /// Example: two roots with 3 and 4 placements under them give "2 top-level nodes, 7
    /// placements".
    /// </summary>
    protected override string DescribeLoaded(IReadOnlyList<TaxonomyNode> items)
        => $"{items.Count} top-level nodes, " +
           $"{items.Sum(r => r.AllItems().Count())} placements";

    /// <summary>
    /// The ?. reads the handler once, so an unsubscribe racing this call cannot cause a null
    /// invocation; with no listeners nothing happens.
    /// </summary>
    protected override void OnSnapshotPublished()
        => TaxonomyChanged?.Invoke(this, EventArgs.Empty);

    public IReadOnlyList<TaxonomyNode> GetRoots() => Current.Roots;

    public TaxonomyNode? GetBySlug(string slug)
        => !string.IsNullOrWhiteSpace(slug) ? Current.BySlug.GetValueOrDefault(slug) : null;

    /// <summary>
    /// Blank item ids return null without reaching the map, which throws on a null key.
    /// </summary>
    public TaxonomyNode? GetByItem(string itemId)
        => !string.IsNullOrWhiteSpace(itemId) ? Current.ByItem.GetValueOrDefault(itemId) : null;

    /// <summary>An immutable tree snapshot plus the maps the lookups read.</summary>
    public sealed class Snapshot
    {
        /// <summary>The root nodes - the full tree.</summary>
        public IReadOnlyList<TaxonomyNode> Roots { get; private init; } = [];

        /// <summary>Every node, keyed by its URL slug.</summary>
        public Dictionary<string, TaxonomyNode> BySlug { get; private init; } = null!;

        /// <summary>Each item id's owning node. The taxonomy says one item belongs in one place;
        /// the first node that claims an item id wins if the data ever breaks that.</summary>
        public Dictionary<string, TaxonomyNode> ByItem { get; private init; } = null!;

        public static Snapshot From(IReadOnlyList<TaxonomyNode> roots)
        {
            var bySlug = new Dictionary<string, TaxonomyNode>(StringComparer.OrdinalIgnoreCase);
            var byItem = new Dictionary<string, TaxonomyNode>(StringComparer.OrdinalIgnoreCase);

            // Nodes at every depth are indexed, not only roots.
            foreach (var node in roots.SelectMany(r => r.DescendantsAndSelf()))
            {
                // A repeated slug keeps the first node reached; later nodes with it stay in the
                // tree but cannot be found by slug.
                bySlug.TryAdd(node.Slug, node);

                foreach (var item in node.Items)
                    byItem.TryAdd(item.Id, node);
            }

            return new Snapshot { Roots = roots, BySlug = bySlug, ByItem = byItem };
        }
    }
}
