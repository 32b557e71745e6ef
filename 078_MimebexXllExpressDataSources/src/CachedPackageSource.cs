using System.IO.Compression;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Mimebex.Setting;

namespace Mimebex.XllExpress.DataSources;

/// <summary>Marks a cached content source whose downloaded file is on disk.</summary>
public interface IRefreshableContentCache
{
    /// <summary>The cache's display name for diagnostics.</summary>
    string Name { get; }

    /// <summary>
    /// Brings the cache up to date with the content host and downloads the file when it is missing
    /// or stale.
    /// </summary>
    Task RefreshAsync(CancellationToken cancellationToken);

    /// <summary>
    /// The key of this cache's hash in the content host's content manifest, or null to opt out of
    /// manifest-driven refresh.
    /// </summary>
    string? ManifestKey => null;

    /// <summary>
    /// Refreshes the cache against a content hash taken from the content manifest. By default this
    /// falls back to <see cref="RefreshAsync(CancellationToken)"/>.
    /// </summary>
    Task RefreshAsync(string? remoteHash, CancellationToken cancellationToken) => RefreshAsync(cancellationToken);
}

/// <summary>
/// Keeps one downloaded package as a gzip-compressed JSON file, records its hash in settings under
/// the given key, and serves the mapped items from memory once loaded.
/// </summary>
public abstract class CachedPackageSource<TPackage, TItem>(
    ISettingService settings,
    ILogger logger,
    string cacheFilePath,
    string cacheHashSettingKey)
    : IRefreshableContentCache, IDisposable where TPackage : class
{
    /// <summary>
    /// Case-insensitive reading lets files written with camelCase names by WriteOptions bind to the
    /// package's properties.
    /// </summary>
    private static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true };
    private static readonly JsonSerializerOptions WriteOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    private readonly ISettingService _settings = settings;
    private readonly string _cacheFilePath = cacheFilePath;
    private readonly string _cacheHashSettingKey = cacheHashSettingKey;
    /// <summary>
    /// Read once at construction, so changing the setting later does not affect an existing
    /// instance.
    /// </summary>
    private readonly bool _updatesEnabled = ContentUpdateSetting.IsEnabled(settings);
    private List<TItem>? _cachedItems;
    private List<string>? _cachedCategories;
    private List<string>? _cachedTags;
    private bool _disposed;

    /// <summary>Whether a local cache file for <see cref="IRefreshableContentCache.Name"/> exists.</summary>
    public bool HasLocalCache => UpdatesEnabled && File.Exists(_cacheFilePath);

    /// <summary>Whether content updates and downloads are enabled — safe to call before initialization.</summary>
    public bool UpdatesEnabled => _updatesEnabled;

    /// <summary>Logger used by derived classes for warnings and diagnostics.</summary>
    protected readonly ILogger Logger = logger;

    /// <summary>Items currently loaded in memory; empty before the first load.</summary>
    protected IReadOnlyList<TItem?> CachedItems => _cachedItems ?? [];

    /// <summary>Categories distilled from the last loaded package.</summary>
    protected IReadOnlyList<string?> CachedCategories => _cachedCategories ?? [];

    /// <summary>Tags distilled from the last loaded package.</summary>
    protected IReadOnlyList<string?> CachedTags => _cachedTags ?? [];

    /// <summary>Retrieves the remote API version hash, or <c>null</c> when the check fails.</summary>
    protected abstract Task<string?> GetApiVersionHashAsync(CancellationToken cancellationToken);

    /// <summary>Downloads the full package from the API; throws on network failure.</summary>
    protected abstract Task<TPackage> DownloadPackageAsync(CancellationToken cancellationToken);

    /// <summary>Extracts the hash identifying a downloaded package, for cache invalidation.</summary>
    protected abstract string GetPackageHash(TPackage package);

    /// <summary>Projects a package into items, categories and tags.</summary>
    protected abstract (List<TItem?> Items, List<string?> Categories, List<string?> Tags) MapPackage(TPackage package);

    /// <summary>
    /// Returns or lazily loads the cached items.
    /// Returns an empty list when updates are off or no local file can be loaded.
    /// </summary>
    public async Task<IReadOnlyList<TItem?>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        if (!UpdatesEnabled)
            return [];

        // Once anything is loaded, memory serves; a later download replaces these items directly.
        if (_cachedItems != null)
            return _cachedItems;

        if (HasLocalCache)
        {
            try
            {
                await LoadFromCacheFileAsync(cancellationToken);
                if (_cachedItems != null)
                {
                    Logger.LogInformation("Loaded {Count} items from local cache", _cachedItems.Count);
                    return _cachedItems;
                }
            }
            catch (Exception ex)
            {
                // A hash mismatch lands here after the stored hash is cleared, so the next check
                // treats the cache as stale and downloads again.
                Logger.LogWarning(ex, "Failed to load from local cache; refresh service will repopulate");
            }
        }
        // An empty result is not memoized; the next call tries the file again.
        return [];
    }

    /// <inheritdoc />
    /// <remarks>The cache file's own name — every concrete source names its cache uniquely.</remarks>
    public virtual string Name => Path.GetFileNameWithoutExtension(_cacheFilePath);

    /// <inheritdoc />
    public virtual string? ManifestKey => null;

    /// <inheritdoc />
    public Task RefreshAsync(CancellationToken cancellationToken) =>
        CheckAndUpdateCacheAsync(cancellationToken);

    /// <inheritdoc />
    /// <remarks>
    /// Downloads only when the manifest's hash differs from the local one or the cache file is
    /// missing. A null remote hash falls back to <see cref="CheckAndUpdateCacheAsync"/>.
    /// </remarks>
    public async Task RefreshAsync(string? remoteHash, CancellationToken cancellationToken)
    {
        if (!UpdatesEnabled)
        {
            Logger.LogDebug("Content updates are off; {Name} is not refreshed", Name);
            return;
        }
        // No manifest hash for this source, so the source's own version check decides.
        if (remoteHash is null)
        {
            await CheckAndUpdateCacheAsync(cancellationToken).ConfigureAwait(false);
            return;
        }
        // Cancellation propagates; any other failure is logged and swallowed, and CacheUpdated is
        // not raised.
        try
        {
            string? cachedHash = _settings.Get<string?>(_cacheHashSettingKey, null);
            // The local hash is only trusted together with its file: a downloaded file gone missing
            // forces a re-download even when the hashes agree.
            if (cachedHash == remoteHash && HasLocalCache)
            {
                Logger.LogDebug("Cache is up to date via manifest (hash: {Hash})", cachedHash);
                return;
            }

            // Both branches download; the message only tells a lost file apart from a stale hash.
            if (!HasLocalCache && cachedHash != null)
                Logger.LogInformation("Cache file missing but hash exists in settings, re-downloading");
            else
                Logger.LogInformation("Cache is stale via manifest (cached: {Cached}, remote: {Remote}), downloading update",
                                      cachedHash ?? "(none)", remoteHash);
            await DownloadAndCacheAsync(cancellationToken).ConfigureAwait(false);
            CacheUpdated?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Manifest-driven refresh failed");
        }
    }

    public async Task CheckAndUpdateCacheAsync(CancellationToken cancellationToken = default)
    {
        if (!UpdatesEnabled)
        {
            Logger.LogDebug("Content updates are off; {Name} is not checked", Name);
            return;
        }
        try
        {
            string? remoteHash = await GetApiVersionHashAsync(cancellationToken);
            // A failed version check downloads nothing; the existing cache keeps serving.
            if (remoteHash == null)
            {
                Logger.LogDebug("API version check returned null");
                return;
            }

            string? cachedHash = _settings.Get<string?>(_cacheHashSettingKey, null);

            // The local hash is only trusted together with its file: a missing cache file must
            // force a re-download even when the hash agrees.
            if (cachedHash == remoteHash && HasLocalCache)
            {
                Logger.LogDebug("Cache is up to date (hash: {Hash})", cachedHash);
                return;
            }

            if (!HasLocalCache && cachedHash != null)
                Logger.LogInformation("Cache file missing but hash exists in settings, re-downloading");
            else
                Logger.LogInformation("Cache is stale (cached: {Cached}, remote: {Remote}), downloading update",
                                      cachedHash ?? "(none)", remoteHash);
            // CacheUpdated is raised only after the download, file write, in-memory swap and hash
            // update have all completed.
            await DownloadAndCacheAsync(cancellationToken);
            CacheUpdated?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to check/update cache from API");
        }
    }

    /// <summary>
    /// Forces a fresh download of the package from the API, regardless of cached hash.
    /// </summary>
    public async Task DownloadAndCacheAsync(CancellationToken cancellationToken = default)
    {
        if (!UpdatesEnabled)
        {
            Logger.LogInformation("Content updates are off; {Name} is not downloaded", Name);
            return;
        }
        Logger.LogInformation("Downloading package from API...");
        // Guards against an implementation returning null despite the non-nullable signature.
        TPackage package = await DownloadPackageAsync(cancellationToken) ?? throw new InvalidOperationException("API returned null package");

        // The hash is stored last, so an exception before it leaves the previous hash in settings
        // and the next check sees the cache as stale.
        await SaveToCacheFileAsync(package, cancellationToken);
        var mapped = MapPackage(package);
        {
            _cachedItems = mapped.Items;
            _cachedCategories = mapped.Categories;
            _cachedTags = mapped.Tags;
            OnItemsLoaded(mapped.Items);
        }

        // The stored hash comes from the package itself, not from the remote hash that triggered
        // the download; if the two differ, the next check downloads again.
        string hash = GetPackageHash(package);
        _settings.Set(_cacheHashSettingKey, hash);

        Logger.LogInformation("Downloaded and cached {Count} items (hash: {Hash})", mapped.Items.Count, hash);
    }

    /// <summary>Fires when a check successfully downloads and caches newer content.</summary>
    public event EventHandler? CacheUpdated;

    /// <summary>Called after items are loaded or refreshed — override to project additional per-item data.</summary>
    protected virtual void OnItemsLoaded(List<TItem?> items)
    {
    }

    private async Task LoadFromCacheFileAsync(CancellationToken cancellationToken)
    {
        Logger.LogDebug("Loading from cache file: {Path}", _cacheFilePath);
        await using FileStream fileStream = File.OpenRead(_cacheFilePath);
        // Mirrors SaveToCacheFileAsync: gzip around JSON text.
        await using GZipStream gzipStream = new(fileStream, CompressionMode.Decompress);
        using StreamReader reader = new(gzipStream);

        string json = await reader.ReadToEndAsync(cancellationToken);
        TPackage? package = JsonSerializer.Deserialize<TPackage>(json, ReadOptions)
            ?? throw new InvalidOperationException("Failed to deserialize cached package");

        // Verify cache file integrity against the stored hash
        string? storedHash = _settings.Get<string?>(_cacheHashSettingKey, null);
        string? fileHash = GetPackageHash(package);

        // A null stored hash means none was recorded yet; the file is then adopted and its hash
        // written below.
        if (storedHash != null && fileHash != storedHash)
        {
            Logger.LogWarning("Cache file hash mismatch (file: {FileHash}, settings: {StoredHash}), clearing settings",
                              fileHash, storedHash);
            // Clearing before throwing makes the next refresh treat the cache as stale even though
            // the file is still present.
            _settings.Set(_cacheHashSettingKey, (string?)null);
            throw new InvalidOperationException("Cache file hash does not match stored hash");
        }

        if (storedHash == null && !string.IsNullOrEmpty(fileHash))
        {
            Logger.LogDebug("Updating settings with cache file hash: {Hash}", fileHash);
            _settings.Set(_cacheHashSettingKey, fileHash);
        }

        var mapped = MapPackage(package);
        _cachedItems = mapped.Items;
        _cachedCategories = mapped.Categories;
        _cachedTags = mapped.Tags;
        OnItemsLoaded(mapped.Items);
    }

    private async Task SaveToCacheFileAsync(TPackage package, CancellationToken cancellationToken)
    {
        string json = JsonSerializer.Serialize(package, WriteOptions);

        await using FileStream fileStream = File.Create(_cacheFilePath);
        await using GZipStream gzipStream = new(fileStream, CompressionLevel.Optimal);
        // Declared in this order so disposal runs writer, gzip, file, flushing the text and the
        // gzip trailer before the file closes.
        await using StreamWriter writer = new(gzipStream);

        await writer.WriteAsync(json);
        Logger.LogDebug("Saved cache to: {Path}", _cacheFilePath);
    }

    /// <inheritdoc />
    public virtual void Dispose()
    {
        // Repeated calls do nothing.
        if (_disposed) return;
        _disposed = true;

        GC.SuppressFinalize(this);
    }

}
