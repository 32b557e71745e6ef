using System.Reactive.Subjects;
using Microsoft.Extensions.Logging;
using Mimebex.Setting;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.XllExpress.Module.ContentRefresh;

/// <summary>
/// Header-probe-first orchestrator: iterate every
/// <see cref="IRefreshableContentCache"/>, ask
/// <see cref="IContentManifestProvider"/> once for the manifest hashes, hand
/// each cache its remote hash explicitly, and let the cache decide whether to
/// GET.
///
/// When no manifest provider is registered, or the manifest has no entry for
/// a cache, that cache is handed a <c>null</c> hash.
/// </summary>
internal sealed class ContentRefreshService : IContentRefreshService, IDisposable
{
    private readonly IReadOnlyList<IRefreshableContentCache> _caches;
    private readonly IContentManifestProvider? _manifestProvider;
    private readonly IContentRefreshGate? _gate;
    private readonly ISettingService? _settings;
    private readonly ILogger<ContentRefreshService> _logger;

    /// <summary>Skip reason recorded on every <see cref="CacheRefreshState"/>
    /// when <see cref="RefreshAllAsync"/> bails because
    /// <see cref="IContentRefreshGate.IsReady"/> is false.</summary>
    internal const string GateClosedReason = "Waiting for sign-in";

    /// <summary>Skip reason when the root content-updates setting is off.</summary>
    internal const string UpdatesOffReason = "Content updates are off";

    public ContentRefreshService(
        IEnumerable<IRefreshableContentCache> caches,
        ILogger<ContentRefreshService> logger,
        IContentManifestProvider? manifestProvider = null,
        IContentRefreshGate? gate = null,
        ISettingService? settings = null)
    {
        // Snapshotted once, so caches registered later are never refreshed. Names must be unique
        // under ordinal comparison: the seeding below throws on a duplicate Name, and "Data" and
        // "data" count as two caches.
        _caches = caches.ToList();
        _manifestProvider = manifestProvider;
        _gate = gate;
        _settings = settings;
        _logger = logger;

        // Seed with every registered cache at Pending so the panel can render
        // a fixed-height list even for caches that haven't refreshed yet.
        // Sets never grow at runtime.
        var initialCaches = _caches.ToDictionary(
            c => c.Name,
            c => new CacheRefreshState(c.Name, LastSuccess: null, LastAttempt: null, LastError: null),
            StringComparer.Ordinal);

        // BehaviorSubject replays this to each new subscriber, so a panel opened mid-cycle renders
        // at once.
        _current = new RefreshState(initialCaches, null, null);
        _subject = new BehaviorSubject<RefreshState>(_current);

        _logger.LogInformation(
            "ContentRefreshService initialized with {Count} caches: {Names}; HasManifestProvider={HasManifestProvider}; HasGate={HasGate}",
            _caches.Count,
            string.Join(", ", _caches.Select(c => c.Name)),
            _manifestProvider is not null,
            _gate is not null);
    }

    /// <inheritdoc />
    public async Task RefreshAllAsync(CancellationToken cancellationToken)
    {
        // With no caches nothing is published, so LastCycleCompletedAt stays null.
        if (_caches.Count == 0)
            return;

        // Gate content updates behind the root setting. Default on, so this
        // only skips when the user has turned updates off; the cached content
        // continues to serve.
        if (!ContentUpdateSetting.IsEnabled(_settings))
        {
            _logger.LogDebug("Content refresh skipped — content updates are off");
            // A skip stamps every cache but not LastCycleCompletedAt, so the footer keeps the time
            // of the last real cycle.
            PublishSkipped(UpdatesOffReason);
            return;
        }

        // Auth gate: when wired, content endpoints sit behind authentication.
        // Holding fetches until the gate reports ready prevents a fresh install
        // with no sign-in from firing one failing request per cache per cycle.
        if (!IsGateOpen())
        {
            _logger.LogDebug("Content refresh skipped — auth gate closed; awaiting readiness signal");
            PublishSkipped(GateClosedReason);
            return;
        }

        // Fetch manifest hashes once per cycle, before fanning out to per-cache
        // refreshes. Without a provider there are no hashes.
        var remoteHashes = await TryFetchManifestHashesAsync(cancellationToken).ConfigureAwait(false);

        _logger.LogInformation(
            "Refreshing {Count} content caches ({Source})",
            _caches.Count,
            remoteHashes is null ? "legacy per-type path" : "manifest-driven");

        // Caches refresh concurrently, and each publishes its own outcome under _stateLock.
        // Ordinary failures are caught per cache, so only cancellation escapes WhenAll. It then
        // skips the cycle-completed stamp.
        await Task.WhenAll(_caches.Select(cache => RefreshOneAsync(cache, remoteHashes, cancellationToken))).ConfigureAwait(false);

        // Stamp LastCycleCompletedAt AFTER every cache has settled — the
        // panel's footer reads it as "last complete refresh at HH:MM".
        PublishCycleCompleted();

        _logger.LogDebug("Content cache refresh cycle complete");
    }

    /// <summary>Publishes a skipped attempt for every registered cache without
    /// calling <see cref="IRefreshableContentCache.RefreshAsync"/>.
    /// <c>LastAttempt</c> advances, <c>LastSuccess</c> is kept, and
    /// <c>LastError</c> carries the reason so the user sees why refresh is
    /// paused. Callers pass the <c>*Reason</c> constant.</summary>
    private void PublishSkipped(string reason)
    {
        // One timestamp for the whole skip, so every cache shows the same attempt time.
        var attemptAt = DateTimeOffset.UtcNow;
        foreach (var cache in _caches)
        {
            PublishCacheOutcome(cache.Name, attemptAt, success: false, error: reason);
        }
    }

    /// <summary>Returns true when the gate is open or absent. Swallows a
    /// misbehaving gate's exception (treats as ready) so it never silently
    /// disables background refresh.</summary>
    private bool IsGateOpen()
    {
        // With no gate registered, refresh is never held for sign-in.
        if (_gate is null)
            return true;

        try
        {
            return _gate.IsReady;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "Content-refresh gate threw on IsReady — proceeding as if ready");
            return true;
        }
    }

    private Task<IReadOnlyDictionary<string, string>?> TryFetchManifestHashesAsync(
        CancellationToken cancellationToken)
    {
        if (_manifestProvider is null)
            return Task.FromResult<IReadOnlyDictionary<string, string>?>(null);

        // The provider's task is returned as is, so a provider exception leaves RefreshAllAsync
        // before any cache runs or publishes. The polling loop logs it. The ! only silences
        // nullability.
        return _manifestProvider.GetManifestHashesAsync(cancellationToken)!;
    }

    private async Task RefreshOneAsync(
        IRefreshableContentCache cache,
        IReadOnlyDictionary<string, string>? remoteHashes,
        CancellationToken cancellationToken)
    {
        // Taken before the fetch, so LastAttempt records when the attempt started, and LastSuccess
        // records the same instant.
        var attemptAt = DateTimeOffset.UtcNow;

        try
        {
            // Hand the cache its remote hash explicitly; null when there is no
            // manifest or no manifest entry for this cache.
            string? expectedRemoteHash = null;
            // A cache with no ManifestKey gets null even when a manifest was fetched.
            if (remoteHashes is not null &&
                cache.ManifestKey is not null &&
                remoteHashes.TryGetValue(cache.ManifestKey, out var hit))
            {
                expectedRemoteHash = hit;
            }

            await cache.RefreshAsync(expectedRemoteHash, cancellationToken).ConfigureAwait(false);
            PublishCacheOutcome(cache.Name, attemptAt, success: true, error: null);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is cooperative shutdown — propagate so the loop exits
            // cleanly instead of recording it as a failure.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Refresh failed for cache '{Name}'", cache.Name);
            // The exception message becomes the cache's LastError text on the panel.
            PublishCacheOutcome(cache.Name, attemptAt, success: false, error: ex.Message);
        }
    }

    /// <summary>Applies one cache outcome under the lock and publishes. Shared
    /// by per-cache outcomes (<see cref="RefreshOneAsync"/>) and the
    /// skip fan-out (<see cref="PublishSkipped"/>) so both stay in
    /// lock-step — see the lock-order rule below before adding a new caller.</summary>
    private void PublishCacheOutcome(string name, DateTimeOffset attemptAt, bool success, string? error)
    {
        lock (_stateLock)
        {
            // Copy-on-write: each update builds a new dictionary and record, so a snapshot already
            // emitted never changes under a subscriber.
            var caches = new Dictionary<string, CacheRefreshState>(_current.Caches, StringComparer.Ordinal);
            // A name that was not seeded gets a fresh entry instead of throwing.
            var existing = caches.TryGetValue(name, out var state)
                ? state
                : new CacheRefreshState(name, null, null, null);

            // Single writer: uses same-tick attemptAt as both LastSuccess and
            // LastAttempt so the panel sees them as one synchronized observation.
            caches[name] = existing with
            {
                LastAttempt = attemptAt,
                LastSuccess = success ? attemptAt : existing.LastSuccess,
                LastError = success ? null : error,
            };

            _current = _current with { Caches = caches };
            // Emitting inside the lock serializes OnNext calls, as Rx observers expect. It also
            // keeps emissions in the order the states were built.
            PublishLocked();
        }
    }

    /// <summary>Stamps <see cref="RefreshState.LastCycleCompletedAt"/> after
    /// every cache has settled. The panel's footer reads it as "last complete
    /// refresh at HH:MM".</summary>
    private void PublishCycleCompleted()
    {
        lock (_stateLock)
        {
            _current = _current with { LastCycleCompletedAt = DateTimeOffset.UtcNow };
            PublishLocked();
        }
    }

    // Current state, protected by _stateLock. Publishing acquires the lock so
    // concurrent cache outcomes don't stomp each other's per-cache update.
    // Lock ordering: callers wanting to update a single cache's state AND emit
    // immediately acquire _stateLock first, mutate, then call PublishLocked.
    private RefreshState _current;
    private readonly BehaviorSubject<RefreshState> _subject;
    private readonly object _stateLock = new();

    /// <inheritdoc />
    public IObservable<RefreshState> State => _subject;

    /// <inheritdoc />
    public void SetNextCycleAt(DateTimeOffset? nextCycleAt)
    {
        lock (_stateLock)
        {
            _current = _current with { NextCycleAt = nextCycleAt };
            PublishLocked();
        }
    }

    /// <summary>Publishes the latest state to subscribers. Caller must hold _stateLock.</summary>
    private void PublishLocked()
    {
        // Catch subscriber exceptions so a misbehaving observer can't propagate
        // into the refresh loop and silently kill subsequent polls.
        try
        {
            _subject.OnNext(_current);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "RefreshState subscriber threw during OnNext — ignored to preserve refresh-loop integrity");
        }
    }

    /// <summary>
    /// Completes the state stream via <see cref="SubjectBase{T}.OnCompleted"/>
    /// and disposes the <see cref="BehaviorSubject{T}"/>. Subscribers (i.e. the
    /// panel) see the completed notification and can drop to an inert state
    /// instead of holding references to a service that no longer publishes.
    /// </summary>
    public void Dispose()
    {
        // Catch a misbehaving subscriber's exception in OnCompleted, mirroring
        // PublishLocked.
        try
        {
            _subject.OnCompleted();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "RefreshState subscriber threw on OnCompleted — ignored");
        }

        // Dispose follows OnCompleted, so subscribers get the completion before the subject is
        // torn down.
        _subject.Dispose();
    }
}
