/*
 * Checks the rules of three data-source base classes by subclassing each with overrides that
 * return fields the tests can set and that count their own calls. Source drives
 * CachedPackageSource: a download writes the cache file and stores the package hash in settings
 * under "Cache.Hash", and later instances or checks use that hash and the file to decide whether
 * to serve or download. Manager drives FallbackSourceManager's order of memoized cache, then
 * embedded fallback, then empty, along with the status it reports. Snapshots drives
 * SnapshotSourceManager's swap from embedded items to downloaded ones. Each test instance gets its
 * own temp directory for settings and cache.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.Setting;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.Tests.DataSources;

public sealed class DataSourceRulesTests : IDisposable
{
    /// <summary>
    /// A GUID in "N" format (32 hex digits, no dashes) gives every test instance its own folder, so
    /// tests never share settings or cache files.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "mimebex-ds-" + Guid.NewGuid().ToString("N"));
    private readonly SettingService _settings;

    /// <summary>
    /// All Source instances in one test share this SettingService, which is how a second instance
    /// sees the hash the first one stored.
    /// </summary>
    public DataSourceRulesTests() => _settings = new SettingService(_dir);

    /// <summary>
    /// xUnit creates a new instance for each test, so this runs after every test and removes the
    /// cache file and settings that test wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, recursive: true);

    public sealed class Package
    {
        public string Hash { get; set; } = "";
        public List<string> Items { get; set; } = [];
    }

    /// <summary>
    /// Each override bumps a counter and returns RemoteHash or Remote, so a test controls what the
    /// server reports and can count how often it was asked; "Cache.Hash" is the settings key the
    /// base uses for the stored hash.
    /// </summary>
    private sealed class Source(ISettingService settings, string path) : CachedPackageSource<Package, string>(
        settings, NullLogger.Instance, path, "Cache.Hash")
    {
        /// <summary>
        /// Setting this to null makes the version check report no hash, which the check test uses
        /// to show that no download follows.
        /// </summary>
        public string? RemoteHash = "h1";
        public Package Remote = new() { Hash = "h1", Items = ["a", "b"] };
        public int Downloads, VersionChecks;
        protected override Task<string?> GetApiVersionHashAsync(CancellationToken ct) { VersionChecks++; return Task.FromResult(RemoteHash); }
        protected override Task<Package> DownloadPackageAsync(CancellationToken ct) { Downloads++; return Task.FromResult(Remote); }
        protected override string GetPackageHash(Package package) => package.Hash;
        /// <summary>
        /// Only Items is mapped; categories and tags come back empty, and the cast to string?
        /// matches the base's tuple element type.
        /// </summary>
        protected override (List<string?> Items, List<string?> Categories, List<string?> Tags) MapPackage(Package p) =>
            (p.Items.Cast<string?>().ToList(), [], []);
    }

    /// <summary>
    /// Built from the same temp directory and passed to every Source, so the file-existence checks
    /// and the deletion below act on the file Source writes.
    /// </summary>
    private string CacheFile => new AppCachePathProvider(_dir).GetCacheFilePath("pkg.json.gz");

    [Fact]
    public async Task Download_WritesCacheAndHash_NextInstanceServesFromFile()
    {
        var first = new Source(_settings, CacheFile);
        await first.DownloadAndCacheAsync();

        Assert.True(File.Exists(CacheFile));
        Assert.Equal("h1", _settings.Get<string?>("Cache.Hash"));
        // A new instance on the same settings must serve from the file, and zero downloads shows
        // GetAllAsync read the file and did not fetch.
        var second = new Source(_settings, CacheFile);
        Assert.Equal(["a", "b"], await second.GetAllAsync());
        Assert.Equal(0, second.Downloads);
    }

    [Fact]
    public async Task CacheFileWithForeignHash_IsNotServed_AndStoredHashIsCleared()
    {
        await new Source(_settings, CacheFile).DownloadAndCacheAsync();
        // The file still holds a package with hash "h1", so the stored hash no longer matches it.
        _settings.Set("Cache.Hash", "other");

        Assert.Empty(await new Source(_settings, CacheFile).GetAllAsync());
        // The mismatch does more than refuse the file: it also removes the stored hash.
        Assert.Null(_settings.Get<string?>("Cache.Hash"));
    }

    [Fact]
    public async Task Check_DownloadsOnlyWhenHashDiffersOrFileIsGone()
    {
        var source = new Source(_settings, CacheFile);
        int updates = 0;
        // CacheUpdated should fire once for each real download, so the two counters must end
        // equal.
        source.CacheUpdated += (_, _) => updates++;

        await source.CheckAndUpdateCacheAsync();            // nothing cached: download
        await source.CheckAndUpdateCacheAsync();            // same hash, file present: no download
        File.Delete(CacheFile);
        await source.CheckAndUpdateCacheAsync();            // same hash, file gone: download
        source.RemoteHash = null;
        await source.CheckAndUpdateCacheAsync();            // version check failed: no download

        // Trace: the first and third checks download, the second and fourth do not, so there are
        // two downloads and two events.
        Assert.Equal(2, source.Downloads);
        Assert.Equal(2, updates);
    }

    [Fact]
    public async Task ManifestHash_DecidesRefresh_NullFallsBackToVersionCheck()
    {
        var source = new Source(_settings, CacheFile);
        await source.RefreshAsync("h1", default);           // no local cache: download
        await source.RefreshAsync("h1", default);           // matches: nothing
        await source.RefreshAsync("h2", default);           // differs: download
        // A manifest hash was given on each of the three calls, so the base never needed to ask
        // for the API version hash.
        Assert.Equal(0, source.VersionChecks);

        // A null manifest hash falls back to GetApiVersionHashAsync. The stored hash is still "h1"
        // because it comes from the downloaded package and not from the "h2" argument, so the
        // version check matches and no third download happens.
        await source.RefreshAsync(null, default);
        Assert.Equal(1, source.VersionChecks);
        Assert.Equal(2, source.Downloads);
    }

    [Fact]
    public async Task UpdatesOff_NothingIsCheckedDownloadedOrServed()
    {
        Assert.True(ContentUpdateSetting.IsEnabled(null));
        Assert.True(ContentUpdateSetting.IsEnabled(_settings));   // unset reads as on
        await new Source(_settings, CacheFile).DownloadAndCacheAsync();
        // Updates are switched off only after a cache file exists, so the asserts show the switch
        // also hides data that is already cached.
        ContentUpdateSetting.Set(_settings, false);

        var source = new Source(_settings, CacheFile);
        await source.CheckAndUpdateCacheAsync();
        await source.DownloadAndCacheAsync();

        // HasLocalCache reads false even though the earlier download left the file on disk.
        Assert.False(source.HasLocalCache);
        Assert.Empty(await source.GetAllAsync());
        Assert.Equal(0, source.VersionChecks + source.Downloads);
    }

    /// <summary>
    /// Overrides let each test choose the cache contents, whether a local file exists, whether the
    /// forced download throws and what fallback exists, and they expose the protected load and
    /// cache-updated handler.
    /// </summary>
    private sealed class Manager() : FallbackSourceManager<string>(NullLogger.Instance)
    {
        public Func<IReadOnlyList<string>> Cache = () => [];
        public IReadOnlyList<string>? Fallback = ["embedded"];
        public bool LocalCache;
        public Exception? DownloadError;
        public int CacheReads;
        public override string StatusMessage => Status.ToString();
        protected override bool HasLocalCache => LocalCache;
        /// <summary>
        /// CacheReads counts real cache loads, which is how the memo test detects a repeated read.
        /// </summary>
        protected override Task<IReadOnlyList<string>> LoadFromCachedSourceAsync(CancellationToken ct) { CacheReads++; return Task.FromResult(Cache()); }
        /// <summary>
        /// A set DownloadError is thrown straight from the call instead of being returned as a
        /// faulted task.
        /// </summary>
        protected override Task ForceDownloadAsync(CancellationToken ct) => DownloadError is null ? Task.CompletedTask : throw DownloadError;
        protected override Task<IReadOnlyList<string>?> GetFallbackItemsAsync(CancellationToken ct) => Task.FromResult(Fallback);
        public Task<IReadOnlyList<string>> Load() => LoadWithFallbackAsync(default);
        public void CacheUpdatedNow() => HandleCacheUpdated();
    }

    [Fact]
    public async Task EmptyOrFailingCache_ServesFallback_ThenUnavailableWithoutOne()
    {
        var manager = new Manager();
        var seen = new List<DataSourceStatus>();
        manager.StatusChanged += (_, s) => seen.Add(s);

        // The default cache returns an empty list, so the load drops through to the embedded
        // fallback.
        Assert.Equal(["embedded"], await manager.Load());
        Assert.Equal(DataSourceStatus.UsingFallback, manager.Status);

        // An HttpRequestException from the cache is absorbed; with no fallback either, the load
        // returns an empty list and reports Unavailable.
        var broken = new Manager { Cache = () => throw new HttpRequestException("offline"), Fallback = null };
        Assert.Empty(await broken.Load());
        Assert.Equal(DataSourceStatus.Unavailable, broken.Status);
        Assert.Equal([DataSourceStatus.UsingFallback], seen);   // Loading is the initial value, not a change

        // An InvalidOperationException is not absorbed the way the network error is; it propagates
        // out of the load.
        var faulty = new Manager { Cache = () => throw new InvalidOperationException("bug") };
        await Assert.ThrowsAsync<InvalidOperationException>(() => faulty.Load());
    }

    [Fact]
    public async Task CachedItems_AreMemoized_StatusTellsWhetherAFileBacksThem()
    {
        var manager = new Manager { Cache = () => ["x"] };
        Assert.Equal(["x"], await manager.Load());
        // LocalCache is false, so the items count as served with no file behind them, hence
        // CacheOffline rather than CacheUpToDate.
        Assert.Equal(DataSourceStatus.CacheOffline, manager.Status);
        await manager.Load();
        // The second Load reused the memoized list, so the cache was read only once.
        Assert.Equal(1, manager.CacheReads);

        manager.LocalCache = true;
        await manager.RefreshCacheAsync();                  // success clears the memo
        // With LocalCache now true, a successful refresh reports CacheUpToDate.
        Assert.Equal(DataSourceStatus.CacheUpToDate, manager.Status);
        await manager.Load();
        // Two reads, because the refresh cleared the memo and forced a fresh cache load.
        Assert.Equal(2, manager.CacheReads);
    }

    [Fact]
    public async Task FailedRefresh_KeepsReportingFallback_CacheUpdateWithoutFileIsOffline()
    {
        // The first Load serves the fallback; the forced download then throws, and the status
        // stays UsingFallback.
        var manager = new Manager { DownloadError = new HttpRequestException("offline") };
        await manager.Load();
        await manager.RefreshCacheAsync();
        Assert.Equal(DataSourceStatus.UsingFallback, manager.Status);

        int refreshed = 0;
        manager.DataRefreshed += (_, _) => refreshed++;
        // The cache-updated handler raises DataRefreshed once, and with no local file the status
        // becomes CacheOffline, replacing UsingFallback.
        manager.CacheUpdatedNow();
        Assert.Equal(DataSourceStatus.CacheOffline, manager.Status);
        Assert.Equal(1, refreshed);
    }

    /// <summary>
    /// The embedded list seeds the first snapshot. ReadCacheAsync returns Downloaded, and Published
    /// completes the first time a snapshot is published, so tests can await the background swap.
    /// </summary>
    private sealed class Snapshots(IReadOnlyList<string> embedded) : SnapshotSourceManager<string, IReadOnlyList<string>>(
        embedded, NullLogger.Instance)
    {
        public IReadOnlyList<string> Downloaded = [];
        /// <summary>
        /// RunContinuationsAsynchronously keeps the awaiting test code from running inline on the
        /// thread that calls TrySetResult.
        /// </summary>
        public TaskCompletionSource Published = new(TaskCreationOptions.RunContinuationsAsynchronously);
        protected override string ContentNoun => "catalog";
        protected override Task<IReadOnlyList<string>> ReadCacheAsync() => Task.FromResult(Downloaded);
        protected override IReadOnlyList<string> BuildSnapshot(IReadOnlyList<string> items) => items;
        protected override void OnSnapshotPublished() => Published.TrySetResult();
        public IReadOnlyList<string> Read() => Current;
        public void DownloadFinished(string reason) => ReloadFromDownload(reason);
    }

    [Fact]
    public async Task Snapshot_EmptyStartupKeepsEmbedded_DownloadReplaces_EmptyDownloadRetires()
    {
        var startEmpty = new Snapshots(["embedded"]);
        Assert.Equal(["embedded"], startEmpty.Read());
        // The delay gives any background cache read time to finish; an empty cache must not
        // replace the embedded items.
        await Task.Delay(50);
        Assert.False(startEmpty.ServingDownloaded);
        Assert.Equal(["embedded"], startEmpty.Read());

        var withFile = new Snapshots(["embedded"]) { Downloaded = ["d1"] };
        withFile.Read();
        // The test waits up to five seconds for the downloaded items to be published before it
        // reads again.
        await withFile.Published.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(["d1"], withFile.Read());

        // A finished download replaces the snapshot even when it holds no items, so
        // ServingDownloaded turns true and the embedded items are gone.
        startEmpty.DownloadFinished("download finished");
        await startEmpty.Published.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.True(startEmpty.ServingDownloaded);
        Assert.Empty(startEmpty.Read());
    }
}
