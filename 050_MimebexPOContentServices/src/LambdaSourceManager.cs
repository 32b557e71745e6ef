using Microsoft.Extensions.Logging;
using Mimebex.Content.V2.Packs;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.Excel.Lambdas.Core;
using Mimebex.PO.Web.Module.Lambdas.Contracts.V2;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.PO.Content.Services;

/// <summary>
/// Source manager for lambdas: the V2 cache (see <see cref="CachedV2LambdaSource"/>), falling back to the embedded lambda pack.
///
/// The fallback is a delegate rather than a <see cref="Mimebex.Content.V2.Packs.LambdaPackReader"/>: production wiring hands in a
/// reader-backed delegate (<c>() =&gt; embedded.Load().Lambdas</c>), while <see cref="Over"/> accepts any list source.
/// </summary>
public sealed class LambdaSourceManager : FallbackSourceManager<LambdaItem>, ILambdaProvider
{
    private readonly CachedV2LambdaSource _cache;
    private readonly Func<IReadOnlyList<GetLambdaSnapshotResponse>> _embedded;

    /// <summary>
    /// The chained constructor only captures the reader in a lambda and never calls it, so this
    /// check still rejects a null reader at construction.
    /// </summary>
    public LambdaSourceManager(CachedV2LambdaSource cache, LambdaPackReader embedded, ILogger<LambdaSourceManager> logger)
        : this(cache, () => embedded.Load().Lambdas, logger)
    {
        ArgumentNullException.ThrowIfNull(embedded);
    }

    private LambdaSourceManager(CachedV2LambdaSource cache, Func<IReadOnlyList<GetLambdaSnapshotResponse>> embedded, ILogger<LambdaSourceManager> logger)
        : base(logger)
    {
        ArgumentNullException.ThrowIfNull(cache);
        ArgumentNullException.ThrowIfNull(embedded);

        _cache = cache;
        _embedded = embedded;

        // forward the cache's notifications to this manager's listeners
        _cache.CacheUpdated += (_, _) => HandleCacheUpdated();
    }

    /// <summary>
    /// A manager over the given cache with the embedded fallback replaced by the given list source.
    /// </summary>
    public static LambdaSourceManager Over(CachedV2LambdaSource cache, Func<IReadOnlyList<GetLambdaSnapshotResponse>> embedded, ILogger<LambdaSourceManager> logger)
        => new(cache, embedded, logger);

    /// <summary>
    /// The Offline text tells apart an API that couldn't be reached (updates on) from the built-in
    /// pack being used by choice (updates off).
    /// </summary>
    public override string StatusMessage => Status switch
    {
        DataSourceStatus.Loading => "Loading...",
        DataSourceStatus.CacheUpToDate => "Cache up to date",
        DataSourceStatus.CacheOffline => "Using cache (API offline)",
        DataSourceStatus.UsingFallback => _cache.UpdatesEnabled ? "Using local lambdas (API offline)" : "Using built-in lambdas (updates off)",
        DataSourceStatus.Unavailable => "No lambdas available",
        _ => string.Empty,
    };

    // The convenience queries resolve the loaded set once and work from it directly.
    public async Task<IReadOnlyList<LambdaListing>> ListAsync(string? text = null, CancellationToken cancellationToken = default)
        => LambdaItem.List(await LoadWithFallbackAsync(cancellationToken), text);

    /// <summary>
    /// GetAsync and GetSnapshotAsync each resolve the set on their own, so two calls may see
    /// different snapshots after a cache update.
    /// </summary>
    public async Task<LambdaDetail?> GetAsync(string idOrSlug, CancellationToken cancellationToken = default)
        => (await FindAsync(idOrSlug, cancellationToken))?.Detail;

    public async Task<ExcelStateSnapshot?> GetSnapshotAsync(string idOrSlug, CancellationToken cancellationToken = default)
        => (await FindAsync(idOrSlug, cancellationToken))?.Snapshot;

    /// <summary>
    /// The token can stop the task before it starts and is passed to GetAllAsync. The mapping step
    /// itself does not check it.
    /// </summary>
    protected override Task<IReadOnlyList<LambdaItem>> LoadFromCachedSourceAsync(CancellationToken cancellationToken)
        // the cache holds the site's wire responses; convert them to items on a worker thread
        => Task.Run<IReadOnlyList<LambdaItem>>(async () => (await _cache.GetAllAsync(cancellationToken).ConfigureAwait(false)).Select(i => LambdaPackMapping.ToItem(i, "")).ToList(), cancellationToken);

    protected override bool HasLocalCache => _cache.HasLocalCache;

    /// <summary>Forces a download into the cache.</summary>
    protected override Task ForceDownloadAsync(CancellationToken cancellationToken)
        => _cache.DownloadAndCacheAsync(cancellationToken);

    protected override Task<IReadOnlyList<LambdaItem>?> GetFallbackItemsAsync(CancellationToken cancellationToken)
        // the embedded pack is read and converted off the caller's thread; an empty pack means no fallback
        => Task.Run<IReadOnlyList<LambdaItem>?>(() =>
        {
            // The delegate runs on every fallback load, and its result is not kept here.
            var responses = _embedded();
            return responses.Count != 0 ? responses.Select(i => LambdaPackMapping.ToItem(i, "")).ToList() : null;
        }, cancellationToken);

    private async Task<LambdaItem?> FindAsync(string idOrSlug, CancellationToken cancellationToken)
    {
        // A null or blank key returns null without loading the set.
        if (string.IsNullOrWhiteSpace(idOrSlug)) return null;
        return LambdaItem.Find(await LoadWithFallbackAsync(cancellationToken), idOrSlug);
    }
}
