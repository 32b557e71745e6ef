using Microsoft.Extensions.Logging;

namespace Mimebex.XllExpress.DataSources;

/// <summary>
/// Common serving shape of snapshot-based content sources — <b>embedded snapshot, reloaded from a
/// downloaded cache file</b>. Concrete sources keep their corpus-specific surface over
/// <see cref="Current"/>; this supplies what they otherwise duplicate.
/// </summary>
/// <remarks>
/// This type tracks whether downloaded content is being served but never triggers a download;
/// acquiring the data is the concrete manager's job. A failed download-triggered reload (see
/// <see cref="ReloadFromDownload"/>) retires the embedded snapshot, while an empty startup reload
/// keeps the embedded snapshot serving.
/// </remarks>
public abstract class SnapshotSourceManager<TItem, TSnapshot> where TSnapshot : class
{
    private readonly ILogger _logger;
    /// <summary>
    /// Volatile so readers on other threads see the latest published snapshot without taking the
    /// semaphore.
    /// </summary>
    private volatile TSnapshot _current;
    private int _primed;
    private readonly SemaphoreSlim _loading = new(1, 1);

    /// <summary>Reads and decodes the downloaded content; empty when there is none (absent/unreadable file).</summary>
    protected abstract Task<IReadOnlyList<TItem>> ReadCacheAsync();

    /// <summary>Assembles the serving snapshot from a loaded corpus (which may be empty).</summary>
    protected abstract TSnapshot BuildSnapshot(IReadOnlyList<TItem> items);

    /// <summary>The content's noun for log messages.</summary>
    protected abstract string ContentNoun { get; }

    /// <summary>
    /// <paramref name="embeddedSnapshot"/> serves until the first downloaded reload completes.
    /// </summary>
    protected SnapshotSourceManager(TSnapshot embeddedSnapshot, ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(embeddedSnapshot);
        _current = embeddedSnapshot;
        _logger = logger;
    }

    /// <summary>True while <see cref="Current"/> is assembled from downloaded content.</summary>
    public bool ServingDownloaded { get; private set; }

    /// <summary>The serving snapshot; the first read starts a background reload from downloaded content.</summary>
    protected TSnapshot Current
    {
        get
        {
            Prime();
            return _current;
        }
    }

    private void Prime()
    {
        // The plain read skips the interlocked exchange once primed; the exchange lets exactly one
        // caller start the first reload.
        if (Volatile.Read(ref _primed) == 0 && Interlocked.Exchange(ref _primed, 1) == 0)
            Reload("first read", downloadIsAuthoritative: false);
    }

    /// <summary>
    /// One-line log description of a freshly served corpus; override for richer detail.
    /// </summary>
    protected virtual string DescribeLoaded(IReadOnlyList<TItem> items) => $"{items.Count} items";

    /// <summary>
    /// Invoked outside the load semaphore, after each successful publish.
    /// </summary>
    protected virtual void OnSnapshotPublished()
    { }

    /// <summary>
    /// Re-assembles <see cref="Current"/> from downloaded content in the background. An empty
    /// download retires the embedded snapshot.
    /// </summary>
    protected void ReloadFromDownload(string reason) => Reload(reason, downloadIsAuthoritative: true);

    /// <summary>
    /// Not awaited: the caller keeps the current snapshot while the reload runs; ReloadAsync
    /// catches read and build failures itself.
    /// </summary>
    private void Reload(string reason, bool downloadIsAuthoritative) => _ = ReloadAsync(reason, downloadIsAuthoritative);

    private async Task ReloadAsync(string reason, bool downloadIsAuthoritative)
    {
        bool published = false;
        // Serializes reloads so they publish in the order they acquire the semaphore.
        await _loading.WaitAsync().ConfigureAwait(false);
        try
        {
            IReadOnlyList<TItem> items = await ReadCacheAsync().ConfigureAwait(false);
            // Never-downloaded content keeps whatever snapshot is serving.
            if (items.Count == 0 && !downloadIsAuthoritative)
            {
                _logger.LogDebug("No readable downloaded {Noun} ({Reason}); serving the embedded catalog", ContentNoun, reason);
                return;
            }
            // Reached with an empty list only for an authoritative download, which publishes an
            // empty snapshot.
            _current = BuildSnapshot(items);
            ServingDownloaded = true;
            published = true;
            if (items.Count == 0)
                _logger.LogInformation("The downloaded {Noun} is empty ({Reason}); the embedded catalog is retired", ContentNoun, reason);
            else
                _logger.LogInformation("Serving the downloaded {Noun} ({Reason}): {Description}", ContentNoun, reason, DescribeLoaded(items));
        }
        catch (Exception ex)
        {
            // Leaves _current and ServingDownloaded as they were.
            _logger.LogWarning(ex, "Could not read the downloaded {Noun}; keeping the current one", ContentNoun);
        }
        finally
        {
            _loading.Release();
        }
        // Runs after the semaphore is released, so the hook never holds up the next reload.
        if (published)
            OnSnapshotPublished();
    }
}
