using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Core;
using Mimebex.Setting;
using Mimebex.XllExpress.DataSources;
using Mimebex.XllExpress.Extensibility.Settings;
using Mimebex.XllExpress.Extensibility.Settings.Messages;

namespace Mimebex.XllExpress.Module.ContentRefresh.ViewModels;

/// <summary>
/// View model for the Content settings panel (group <c>"Updates"</c>, name
/// <c>"Content"</c>) — the single dashboard surface for cache refresh.
/// Surfaces "is the refresh system alive?" through a status line, a
/// per-cache table, and a refresh-all command.
/// </summary>
/// <remarks>
/// <para>
/// The first <c>IContentRefreshService.State</c> value seeds
/// <see cref="Caches"/>; every subsequent value is marshalled to the UI
/// thread and updates the existing rows in place (keyed by the
/// <see cref="RefreshState.Caches"/> names), so rows retain identity.
/// <see cref="LastCycleCompletedAt"/> and <see cref="NextCycleAt"/> are
/// projected from the same state.
/// </para>
/// <para>
/// An <c>"Update on start"</c> toggle persists the preference for the next
/// Excel launch and posts a restart message when the value differs from the
/// launch-time snapshot.
/// </para>
/// </remarks>
public sealed partial class ContentRefreshSectionViewModel : SettingsPanelBase, IDisposable
{
    private readonly IContentRefreshService _service;
    private readonly IUIDispatcher _dispatcher;
    private readonly ILogger<ContentRefreshSectionViewModel> _logger;
    private readonly TimeProvider _timeProvider;
    private readonly IDisposable _stateSubscription;
    private readonly CancellationTokenSource _vmCts = new();
    private readonly ISettingService? _settings;
    private readonly IMessenger? _messenger;
    private readonly bool _autoUpdateAtStart;

    // Single-threaded UI dispatch + background-tick reads race against Dispose
    // on View unloaded (delegate checks _disposed at entry; ApplyState bails
    // before mutating bindable state). volatile keeps the reads non-stale
    // across threads.
    private volatile bool _disposed;

    // Threaded state: the seed may arrive on a different thread;
    // read on background tick → BeginInvoke decision.
    private volatile bool _initialSnapshotApplied;

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private bool _isAutoUpdateEnabled;

    [ObservableProperty]
    private DateTimeOffset? _lastCycleCompletedAt;

    [ObservableProperty]
    private DateTimeOffset? _nextCycleAt;

    /// <summary>Initializes a new instance of the <see cref="ContentRefreshSectionViewModel"/> class.</summary>
    /// <param name="service">
    /// The host-side <see cref="IContentRefreshService"/> instance.
    /// </param>
    /// <param name="dispatcher">
    /// Marshals state-change updates onto the UI thread. Required — the state
    /// subscription fires on the cache engine's background tick.
    /// </param>
    /// <param name="logger">
    /// Source of diagnostic logs.
    /// </param>
    /// <param name="timeProvider">
    /// Clock seam consumed by <see cref="StatusText"/>'s relative-time helper;
    /// defaults to <see cref="TimeProvider.System"/>.
    /// </param>
    /// <param name="settings">
    /// The setting service, used to persist the "Update on start" preference and
    /// to snapshot its launch-time value so a subsequent restart prompt fires
    /// only on actual change. Optional so existing callers stay source-compatible.
    /// </param>
    /// <param name="messenger">
    /// Posts <see cref="RestartExcelMessage"/> when the user toggles the auto-
    /// update switch, so the shell can prompt to relaunch. Optional.
    /// </param>
    public ContentRefreshSectionViewModel(
        IContentRefreshService service,
        IUIDispatcher dispatcher,
        ILogger<ContentRefreshSectionViewModel> logger,
        TimeProvider? timeProvider = null,
        ISettingService? settings = null,
        IMessenger? messenger = null)
    {
        // Panel-local Name is the short display tag of the panel.
        Name = "Content";
        _service = service;
        _dispatcher = dispatcher;
        _logger = logger;
        _settings = settings;
        _messenger = messenger;

        // Seed the bindable toggle from the persisted preference.
        _isAutoUpdateEnabled = ContentUpdateSetting.IsEnabled(settings);
        // Launch-time snapshot for the restart prompt. It is never updated, so toggling back to
        // this value posts nothing.
        _autoUpdateAtStart = _isAutoUpdateEnabled;
        _timeProvider = timeProvider ?? TimeProvider.System;

        RefreshCommand = new AsyncRelayCommand(async () => await RefreshAsync(), CanRefresh);

        // Subscribe to the upstream output now. The first value populates
        // `Caches`; later values update the existing rows.
        _stateSubscription = _service.State.Subscribe(HandleState);
    }

    /// <summary>
    /// Gets the live status string the dashboard line binds to, e.g.
    /// <c>"Just checked"</c>, <c>"14 days ago"</c> or
    /// <c>"Checking for updates…"</c>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Three render shapes:
    /// <list type="bullet">
    /// <item><see cref="IsRefreshing"/> reads <c>Checking for updates…</c>.</item>
    /// <item>Never-completed reads <c>Not yet checked.</c>.</item>
    /// <item>Otherwise <see cref="FormatRelative"/> of <see cref="LastCycleCompletedAt"/>.</item>
    /// </list>
    /// </para>
    /// <para>
    /// Implemented as a computed property that never raises change events on
    /// its own; the manual <c>OnPropertyChanged(nameof(StatusText))</c>
    /// dispatch in <see cref="OnLastCycleCompletedAtChanged"/> /
    /// <see cref="OnIsRefreshingChanged"/> keeps it in lockstep with state
    /// mutations.
    /// </para>
    /// </remarks>
    public string StatusText
    {
        get
        {
            if (IsRefreshing)
            {
                return "Checking for updates…";
            }

            // The clock is read only when the getter runs, which happens on the change
            // notifications below. With no further state change the text can stay "Just checked"
            // past the hour.
            return LastCycleCompletedAt is { } at
                ? FormatRelative(at, _timeProvider.GetUtcNow())
                : "Not yet checked.";
        }
    }

    /// <summary>
    /// Formats a relative-time delta into a human string.
    /// </summary>
    /// <param name="lastCheck">The timestamp captured by <see cref="LastCycleCompletedAt"/>.</param>
    /// <param name="now">The current UTC clock reading (passed in — not re-read inside).</param>
    /// <returns>
    /// One of <c>"Just checked"</c>, <c>"Checked today"</c>,
    /// <c>"Checked yesterday"</c>, <c>"N days ago"</c> (N in 2..29), or
    /// <c>"Last check: yyyy-MM-dd"</c> for anything 30 days or older.
    /// </returns>
    /// <remarks>
    /// Internal so the test assembly can drive every bucket directly without
    /// going through the live view model.
    /// </remarks>
    internal static string FormatRelative(DateTimeOffset lastCheck, DateTimeOffset now)
    {
        var delta = now - lastCheck;
        // Checks run shortest first, so each bucket is a half-open range. A future lastCheck gives
        // a negative delta and also lands here.
        if (delta < TimeSpan.FromHours(1))
        {
            return "Just checked";
        }

        if (delta < TimeSpan.FromDays(1))
        {
            return "Checked today";
        }

        if (delta < TimeSpan.FromDays(2))
        {
            return "Checked yesterday";
        }

        if (delta < TimeSpan.FromDays(30))
        {
            // TotalDays is truncated: 2 days 23 hours shows "2 days ago", and 29.9 days shows "29
            // days ago".
            return $"{(int)delta.TotalDays} days ago";
        }

        // Formatted in lastCheck's own offset, not converted to now's, so the date is the calendar
        // day at that offset.
        return "Last check: " + lastCheck.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <inheritdoc />
    public override string Group => "Updates";

    /// <summary>
    /// Gets the command that triggers a fresh on-demand cycle. Surfaces the
    /// running state via <see cref="IsRefreshing"/> for button disable.
    /// </summary>
    public IAsyncRelayCommand RefreshCommand { get; }

    /// <summary>
    /// Gets the per-cache rows. Rows are updated in place on each state
    /// tick — never replaced — so bound items preserve their identity.
    /// </summary>
    public ObservableCollection<CacheStatusRow> Caches { get; } = new();

    /// <summary>
    /// Refresh is offered only with auto-update on and no run in flight. Both inputs call
    /// NotifyCanExecuteChanged when they flip.
    /// </summary>
    private bool CanRefresh() => !IsRefreshing && IsAutoUpdateEnabled;

    private async Task RefreshAsync()
    {
        // Set on the calling thread before the first await, so the button disables before the
        // service runs.
        IsRefreshing = true;
        try
        {
            // ConfigureAwait(false) lets the continuation and finally run on any thread, hence the
            // dispatcher hop below. Failures are logged and swallowed, so the command's task
            // completes without an exception.
            await _service.RefreshAllAsync(_vmCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Shutdown — drop quietly.
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Manual content refresh failed unexpectedly");
        }
        finally
        {
            _dispatcher.BeginInvoke(() =>
            {
                // Skipped after Dispose so no bindable state changes on a disposed view model.
                if (_disposed)
                {
                    return;
                }

                IsRefreshing = false;
            });
        }
    }

    private void HandleState(RefreshState state)
    {
        if (!_initialSnapshotApplied)
        {
            // Initial snapshot has not landed yet — populate directly. The
            // subscribe may have been delivered on any thread; PopulateInitial
            // mutates `Caches` (a bound ObservableCollection), so the caller
            // is responsible for ensuring this only runs on the UI thread.
            _initialSnapshotApplied = true;
            // The flag is set before populating, so any value arriving during PopulateInitial
            // takes the dispatched path instead of seeding a second time.
            PopulateInitial(state);
        }
        else
        {
            _dispatcher.BeginInvoke(() => ApplyState(state));
        }
    }

    private void PopulateInitial(RefreshState state)
    {
        LastCycleCompletedAt = state.LastCycleCompletedAt;
        NextCycleAt = state.NextCycleAt;

        foreach (var (name, s) in state.Caches)
        {
            var row = new CacheStatusRow(name, s.LastSuccess, s.LastAttempt, s.LastError);
            Caches.Add(row);
            _rowsByName[name] = row;
        }
    }

    private readonly Dictionary<string, CacheStatusRow> _rowsByName = new(StringComparer.Ordinal);

    private void ApplyState(RefreshState state)
    {
        if (_disposed)
        {
            return;
        }

        // Both times are overwritten on every tick, including with null, which returns the status
        // line to "Not yet checked.".
        LastCycleCompletedAt = state.LastCycleCompletedAt;
        NextCycleAt = state.NextCycleAt;

        foreach (var (name, s) in state.Caches)
        {
            // Only names present in the initial snapshot have rows. A cache first seen later is
            // not added, and a cache no longer listed keeps its last values.
            if (_rowsByName.TryGetValue(name, out var row))
            {
                row.Update(s.LastSuccess, s.LastAttempt, s.LastError);
            }
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // Set first so dispatcher callbacks already queued bail out, then the subscription is
        // dropped so no new ticks are queued.
        _disposed = true;
        _stateSubscription.Dispose();

        // The refresh call consults `_vmCts.Token` so cancel is the
        // shutdown signal the in-flight call observes; the CTS itself must
        // still be disposed. The ObjectDisposedException guard covers the
        // case where the VM is disposed twice.
        try
        {
            _vmCts.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }

        _vmCts.Dispose();
    }

    // Re-evaluate the button's CanExecute whenever IsRefreshing flips.
    // Generated partial-method hook on [ObservableProperty].
    partial void OnIsRefreshingChanged(bool value)
    {
        RefreshCommand.NotifyCanExecuteChanged();

        // StatusText reads IsRefreshing, so its value may have changed.
        OnPropertyChanged(nameof(StatusText));
    }

    /// <summary>Re-enables / disables Refresh when the update preference flips, and persists it.</summary>
    /// <param name="value">The newly bound auto-update preference.</param>
    /// <remarks>
    /// Persisting on toggle (rather than on panel-close / app-quit) keeps the
    /// update-enabled state robust to crashes. When the value differs from the
    /// launch-time snapshot the panel posts <see cref="RestartExcelMessage"/>
    /// so the shell prompts to relaunch.
    /// </remarks>
    partial void OnIsAutoUpdateEnabledChanged(bool value)
    {
        // Refresh availability tracks the toggle even without a setting service. Saving the value
        // and posting the restart message both need one.
        RefreshCommand.NotifyCanExecuteChanged();

        if (_settings is null)
        {
            return;
        }

        ContentUpdateSetting.Set(_settings, value);

        if (value != _autoUpdateAtStart)
        {
            // Sent on every flip that ends away from the launch value. With no messenger the
            // preference is still saved.
            _messenger?.Send(new RestartExcelMessage());
        }
    }

    /// <summary>
    /// Fires <c>PropertyChanged</c> for <see cref="StatusText"/> whenever
    /// <see cref="LastCycleCompletedAt"/> changes, so status-line bindings
    /// rebind without polling.
    /// </summary>
    partial void OnLastCycleCompletedAtChanged(DateTimeOffset? value)
    {
        OnPropertyChanged(nameof(StatusText));
    }
}
