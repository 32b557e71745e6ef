using Microsoft.Extensions.Logging;
using Mimebex.Content.V2.Packs;
using Mimebex.Excel.Blueprints.Core;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.PO.Content.Services;

/// <summary>
/// Source manager for blueprints: the V2 cache (see <see cref="CachedV2BlueprintSource"/>), falling back to the embedded
/// blueprint pack.
/// </summary>
public sealed class BlueprintSourceManager : FallbackSourceManager<BlueprintItem>, IBlueprintProvider
{
    private readonly CachedV2BlueprintSource _cache;
    private readonly InMemoryBlueprintProvider _embedded;

    public BlueprintSourceManager(CachedV2BlueprintSource cache, InMemoryBlueprintProvider embedded, ILogger<BlueprintSourceManager> logger)
        : base(logger)
    {
        ArgumentNullException.ThrowIfNull(cache);
        ArgumentNullException.ThrowIfNull(embedded);

        _cache = cache;
        _embedded = embedded;

        // forward the cache's notifications to this manager's listeners
        _cache.CacheUpdated += (_, _) => HandleCacheUpdated();
    }

    public override string StatusMessage => Status switch
    {
        DataSourceStatus.Loading => "Loading...",
        DataSourceStatus.CacheUpToDate => "Cache up to date",
        DataSourceStatus.CacheOffline => "Using cache (API offline)",
        DataSourceStatus.UsingFallback => _cache.UpdatesEnabled ? "Using local blueprints (API offline)" : "Using built-in blueprints (updates off)",
        DataSourceStatus.Unavailable => "No blueprints available",
        _ => string.Empty,
    };

    public async Task<IReadOnlyList<BlueprintListing>> ListAsync(string? text = null, CancellationToken cancellationToken = default)
        => BlueprintItem.List(await LoadWithFallbackAsync(cancellationToken), text);

    public async Task<BlueprintDetail?> GetAsync(string idOrSlug, CancellationToken cancellationToken = default)
        => BlueprintItem.Find(await LoadWithFallbackAsync(cancellationToken), idOrSlug)?.Detail;

    public async Task<ExcelStateSnapshot?> GetSnapshotAsync(string idOrSlug, CancellationToken cancellationToken = default)
        => BlueprintItem.Find(await LoadWithFallbackAsync(cancellationToken), idOrSlug)?.Snapshot;

    protected override Task<IReadOnlyList<BlueprintItem>> LoadFromCachedSourceAsync(CancellationToken cancellationToken)
        // the cache holds the site's wire responses; convert them to items on a worker thread
        => Task.Run<IReadOnlyList<BlueprintItem>>(async () => (await _cache.GetAllAsync(cancellationToken).ConfigureAwait(false)).Select(i => BlueprintPackMapping.ToItem(i)).ToList(), cancellationToken);

    protected override bool HasLocalCache => _cache.HasLocalCache;

    /// <summary>Forces a download into the cache.</summary>
    protected override Task ForceDownloadAsync(CancellationToken cancellationToken)
        => _cache.DownloadAndCacheAsync(cancellationToken);

    protected override Task<IReadOnlyList<BlueprintItem>?> GetFallbackItemsAsync(CancellationToken cancellationToken)
        // the embedded pack is read off the caller's thread; an empty pack means no fallback
        => Task.Run<IReadOnlyList<BlueprintItem>?>(() => _embedded.Items.Count != 0 ? _embedded.Items : null, cancellationToken);
}
