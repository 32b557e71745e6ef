/*
 * Tests cover the content refresh service, its polling loop, the module that wires both into a
 * host, and the view model for the settings panel. Small classes in the test implement the cache,
 * manifest, gate and settings interfaces and record what the service asks of them. Service builds
 * the real service over these classes, and Latest reads the state it last published.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.Excel.Core;
using Mimebex.Setting;
using Mimebex.Tests.Modules;
using Mimebex.XllExpress.DataSources;
using Mimebex.XllExpress.Extensibility.Settings.Messages;
using Mimebex.XllExpress.Module.ContentRefresh;
using Mimebex.XllExpress.Module.ContentRefresh.ViewModels;

namespace Mimebex.Tests.ContentRefresh;

public class ContentRefreshTests
{
    /// <summary>
    /// Each refresh records the hash it was given before anything else, so a failing cache still
    /// shows the attempt. The hashless overload throws, so a test passes only if the service calls
    /// the hash overload. Refreshed completes on the first success and runs its continuations
    /// asynchronously, so awaiting test code does not run on the refreshing thread.
    /// </summary>
    sealed class Cache(string name, string? key = null, string? fails = null) : IRefreshableContentCache
    {
        public string Name => name;
        public string? ManifestKey => key;
        public List<string?> Hashes { get; } = [];
        public TaskCompletionSource Refreshed { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public Task RefreshAsync(CancellationToken ct) => throw new NotSupportedException();
        public Task RefreshAsync(string? hash, CancellationToken ct)
        {
            Hashes.Add(hash);
            if (fails is not null) throw new InvalidOperationException(fails);
            Refreshed.TrySetResult();
            return Task.CompletedTask;
        }
    }

    sealed class Manifest(Dictionary<string, string> hashes) : IContentManifestProvider
    {
        public Task<IReadOnlyDictionary<string, string>> GetManifestHashesAsync(CancellationToken ct = default) => Task.FromResult<IReadOnlyDictionary<string, string>>(hashes);
    }

    /// <summary>
    /// Setting IsReady directly raises no event; only Open raises ReadyChanged, which is how the
    /// module test signals a sign-in.
    /// </summary>
    sealed class Gate : IContentRefreshGate
    {
        public bool IsReady { get; set; }
        public event EventHandler? ReadyChanged;
        public void Open() { IsReady = true; ReadyChanged?.Invoke(this, EventArgs.Empty); }
    }

    sealed class Settings : ISettingService
    {
        public Dictionary<string, object?> Values { get; } = [];
        /// <summary>
        /// A missing key returns the caller's default; a stored value of another type fails the
        /// cast.
        /// </summary>
        public T? Get<T>(string key, T? d = default) => Values.TryGetValue(key, out var v) ? (T?)v : d;
        public void Set<T>(string key, T value) => Values[key] = value;
        public bool Contains(string key) => Values.ContainsKey(key);
        public void Remove(string key) => Values.Remove(key);
    }

    /// <summary>
    /// Any dependency not given is passed to the service as null.
    /// </summary>
    static ContentRefreshService Service(IEnumerable<IRefreshableContentCache> caches, IContentManifestProvider? manifest = null, IContentRefreshGate? gate = null, ISettingService? settings = null) =>
        new(caches, NullLogger<ContentRefreshService>.Instance, manifest, gate, settings);

    static RefreshState Latest(IContentRefreshService service)
    {
        RefreshState? state = null;
        // The subscription is disposed straight away, so this depends on State pushing its current
        // value during Subscribe; otherwise it would return null.
        using (service.State.Subscribe(s => state = s)) return state!;
    }

    [Fact]
    public async Task RefreshAll_HandsEachCacheItsManifestHash_AndRecordsAFailurePerCache()
    {
        // functions has a manifest key that the manifest holds, lambdas has no key, and broken has
        // a key the manifest lacks and also throws.
        Cache functions = new("functions", "fn"), lambdas = new("lambdas"), broken = new("broken", "bp", fails: "offline");
        using var service = Service([functions, lambdas, broken], new Manifest(new() { ["fn"] = "h1" }));

        await service.RefreshAllAsync(CancellationToken.None);

        Assert.Equal(["h1"], functions.Hashes);
        // A cache without a manifest key is refreshed with a null hash.
        Assert.Equal([null], lambdas.Hashes);
        var state = Latest(service);
        Assert.NotNull(state.LastCycleCompletedAt);
        Assert.Equal(state.Caches["functions"].LastAttempt, state.Caches["functions"].LastSuccess);
        Assert.Null(state.Caches["functions"].LastError);
        // The exception message becomes LastError, and a cache that never succeeded keeps a null
        // LastSuccess.
        Assert.Equal(("offline", null), (state.Caches["broken"].LastError, state.Caches["broken"].LastSuccess));
    }

    [Fact]
    public async Task RefreshAll_WithUpdatesOffOrSignInPending_SkipsEveryCache_KeepingTheLastSuccess()
    {
        var cache = new Cache("functions");
        var gate = new Gate { IsReady = true };
        var settings = new Settings();
        using var service = Service([cache], gate: gate, settings: settings);
        await service.RefreshAllAsync(CancellationToken.None);
        var first = Latest(service);

        gate.IsReady = false;
        await service.RefreshAllAsync(CancellationToken.None);
        var gated = Latest(service).Caches["functions"];
        // A skipped cycle writes a reason into LastError but keeps the LastSuccess from the
        // earlier cycle.
        Assert.Equal(("Waiting for sign-in", first.Caches["functions"].LastSuccess), (gated.LastError, gated.LastSuccess));

        // The settings switch is checked before the gate.
        settings.Set(ContentUpdateSetting.Key, false);
        await service.RefreshAllAsync(CancellationToken.None);
        Assert.Equal("Content updates are off", Latest(service).Caches["functions"].LastError);
        // Only the first cycle reached the cache, and the skipped cycles left LastCycleCompletedAt
        // unchanged.
        Assert.Single(cache.Hashes);
        Assert.Equal(first.LastCycleCompletedAt, Latest(service).LastCycleCompletedAt);
    }

    /// <summary>
    /// The first call throws an ordinary exception. The second throws a cancellation while the
    /// loop's token is still live. The third cancels the token and then throws through it. Next
    /// records each value the loop schedules.
    /// </summary>
    sealed class Scripted(CancellationTokenSource cts) : IContentRefreshService
    {
        public int Calls;
        public List<DateTimeOffset?> Next { get; } = [];
        public IObservable<RefreshState> State => throw new NotSupportedException();
        public void SetNextCycleAt(DateTimeOffset? at) => Next.Add(at);
        public Task RefreshAllAsync(CancellationToken ct)
        {
            if (++Calls == 1) throw new InvalidOperationException("manifest exploded");
            // A cache's request timing out is not a shutdown.
            if (Calls == 2) throw new TaskCanceledException("request timed out");
            cts.Cancel();
            ct.ThrowIfCancellationRequested();
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task PollingLoop_SurvivesAFailedOrTimedOutCycle_AndClearsTheNextCycleWhenCancelled()
    {
        using var cts = new CancellationTokenSource();
        var service = new Scripted(cts);

        // A zero interval lets the loop go straight on to the next cycle.
        await PollingLoop.RunAsync(service, TimeSpan.Zero, NullLogger.Instance, cts.Token);

        // Three calls show that the loop carried on after both the failure and the timeout.
        // Because RunAsync returned instead of throwing, cancellation ended the loop quietly.
        Assert.Equal(3, service.Calls);
        Assert.NotNull(service.Next[0]);
        Assert.Null(service.Next[^1]);
    }

    [Fact]
    public async Task Module_RefreshesAsSoonAsSignInOpensTheGate()
    {
        var cache = new Cache("functions");
        var gate = new Gate();
        ContentRefreshModule module = null!;
        var host = ModuleHost.Start(s => s.AddSingleton<IRefreshableContentCache>(cache).AddSingleton<IContentRefreshGate>(gate),
            c => module = new ContentRefreshModule(c));
        Assert.Contains(host.Panels.Registrations, r => r.PanelType == typeof(ContentRefreshSectionViewModel));

        // Wait for the first cycle to be skipped behind the closed gate, then sign in.
        var skipped = new TaskCompletionSource();
        // The first cycle runs while the gate is closed, so it records a LastError. The 10-second
        // wait bounds how long that may take.
        using (host.Services.GetRequiredService<IContentRefreshService>().State.Subscribe(s => { if (s.Caches["functions"].LastError is not null) skipped.TrySetResult(); }))
            await skipped.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Empty(cache.Hashes);

        gate.Open();
        // This wait passes only if opening the gate leads to a refresh within 10 seconds.
        await cache.Refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        module.OnShutdown();
    }

    [Fact]
    public async Task Panel_UpdatesItsRowsInPlace_AndTheUpdateSwitchSavesAndAsksForARestart()
    {
        using var service = Service([new Cache("functions"), new Cache("broken", fails: "offline")]);
        var settings = new Settings();
        var messenger = new StrongReferenceMessenger();
        var restarts = 0;
        messenger.Register<RestartExcelMessage>(this, (_, _) => restarts++);
        using var vm = new ContentRefreshSectionViewModel(service, new InlineDispatcher(), NullLogger<ContentRefreshSectionViewModel>.Instance, settings: settings, messenger: messenger);
        // The rows are kept from before the refresh so they can be compared after it.
        var rows = vm.Caches.ToList();
        Assert.Equal("Not yet checked.", vm.StatusText);

        await vm.RefreshCommand.ExecuteAsync(null);

        // The same row objects remain after the refresh.
        Assert.Equal(rows, vm.Caches);
        Assert.True(rows[0].HasEverSucceeded && !rows[0].HasError);
        Assert.True(rows[1].HasError && !rows[1].HasEverSucceeded);
        Assert.Equal("Just checked", vm.StatusText);

        // Switching updates off disables the refresh command, stores false under the setting key
        // and sends one restart message.
        vm.IsAutoUpdateEnabled = false;
        Assert.False(vm.RefreshCommand.CanExecute(null));
        Assert.Equal(false, settings.Values[ContentUpdateSetting.Key]);
        Assert.Equal(1, restarts);
    }

    [Fact]
    public void StatusText_BucketsTheTimeSinceTheLastCheck()
    {
        var now = new DateTimeOffset(2024, 3, 31, 12, 0, 0, TimeSpan.Zero);
        string Ago(TimeSpan t) => ContentRefreshSectionViewModel.FormatRelative(now - t, now);

        // Buckets go by elapsed time, not calendar day. Anything under an hour is "Just checked",
        // 47 hours is still "yesterday", and 71 hours is floored to 2 days.
        Assert.Equal("Just checked", Ago(TimeSpan.FromMinutes(59)));
        Assert.Equal("Checked today", Ago(TimeSpan.FromHours(1)));
        Assert.Equal("Checked yesterday", Ago(TimeSpan.FromHours(47)));
        Assert.Equal("2 days ago", Ago(TimeSpan.FromHours(71)));
        Assert.Equal("29 days ago", Ago(TimeSpan.FromDays(29.9)));
        // From 30 days the text switches to the date of the check.
        Assert.Equal("Last check: 2024-03-01", Ago(TimeSpan.FromDays(30)));
    }
}
