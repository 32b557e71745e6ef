/*
 * Serves snippet documents from an immutable snapshot that starts as the embedded pack and is
 * handed to ReloadFromDownload whenever the download cache raises CacheUpdated. The base class
 * holds the current snapshot. This class supplies how to read the cache, build a snapshot and
 * describe it in logs. Each lookup reads whichever snapshot is current at that moment.
 */
using Microsoft.Extensions.Logging;
using Mimebex.PO.Snippets;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.PO.Content.Services;

/// <summary>
/// Snippet content for the rest of the layer, held as a flat (non-hierarchical) list. One
/// immutable snapshot holds the documents and the two lookup indexes.
/// </summary>
public sealed class SnippetSourceManager
    : SnapshotSourceManager<SnippetDocument, SnippetSourceManager.Snapshot>, ISnippetRepository
{
    private readonly CachedV2SnippetSource _cache;

    /// <summary>
    /// The embedded null check sits inside the base call because the base constructor runs before
    /// this body, so a null embedded throws before cache is checked.
    /// </summary>
    public SnippetSourceManager(
        CachedV2SnippetSource cache,
        ISnippetRepository embedded,
        ILogger<SnippetSourceManager> logger)
        : base(Snapshot.From((embedded ?? throw new ArgumentNullException(nameof(embedded))).GetAll()), logger)
    {
        ArgumentNullException.ThrowIfNull(cache);
        _cache = cache;

        // The handler ignores sender and arguments, so every CacheUpdated event after construction
        // triggers a reload.
        _cache.CacheUpdated += (_, _) => ReloadFromDownload("a download landed");
    }

    /// <summary>True once a downloaded snippet pack is being served.</summary>
    public bool UsingDownloadedSnippets => ServingDownloaded;

    protected override string ContentNoun => "snippet pack";

    protected override Task<IReadOnlyList<SnippetDocument>> ReadCacheAsync()
        => _cache.GetAllAsync();

    protected override Snapshot BuildSnapshot(IReadOnlyList<SnippetDocument> items) => Snapshot.From(items);

    protected override string DescribeLoaded(IReadOnlyList<SnippetDocument> items)
        => $"{items.Count} snippets";

    /// <summary>
    /// A null, empty or whitespace id returns null without reading the snapshot, and matching
    /// ignores case, so "ABC" finds "abc".
    /// </summary>
    public SnippetDocument? GetSnippetById(string id)
        => !string.IsNullOrWhiteSpace(id) ? Current.ById.GetValueOrDefault(id) : null;

    public SnippetDocument? GetSnippetByFunction(string function)
        => !string.IsNullOrWhiteSpace(function) ? Current.ByFunction.GetValueOrDefault(function) : null;

    public IReadOnlyList<SnippetDocument> GetAll() => Current.All;

    /// <summary>An immutable pack snapshot plus the maps the lookups read.</summary>
    public sealed class Snapshot
    {
        public IReadOnlyList<SnippetDocument> All { get; private init; } = [];

        public Dictionary<string, SnippetDocument> ById { get; private init; } = null!;
        public Dictionary<string, SnippetDocument> ByFunction { get; private init; } = null!;

        public static Snapshot From(IReadOnlyList<SnippetDocument> documents)
        {
            var byId = new Dictionary<string, SnippetDocument>(StringComparer.OrdinalIgnoreCase);
            var byFunction = new Dictionary<string, SnippetDocument>(StringComparer.OrdinalIgnoreCase);

            foreach (var doc in documents)
            {
                // TryAdd keeps the first document for a repeated id, so later duplicates stay in
                // All but are unreachable by id.
                byId.TryAdd(doc.Id, doc);

                // Documents whose CallableName is null are left out of ByFunction.
                var callable = doc.CallableName();
                if (callable is not null)
                    byFunction.TryAdd(callable, doc);
            }

            return new Snapshot { All = documents, ById = byId, ByFunction = byFunction };
        }
    }
}
