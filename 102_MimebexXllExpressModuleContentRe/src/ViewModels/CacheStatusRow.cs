using CommunityToolkit.Mvvm.ComponentModel;

namespace Mimebex.XllExpress.Module.ContentRefresh.ViewModels;

/// <summary>
/// Per-cache display state for one row in the Content dashboard. Adapts the
/// engine's immutable <see cref="Mimebex.XllExpress.Module.ContentRefresh.CacheRefreshState"/>
/// into a UI-bindable observable with derived display fields.
/// </summary>
/// <remarks>
/// <para>
/// One instance per cache, keyed by <see cref="Name"/>. Created when the
/// <see cref="ContentRefreshSectionViewModel"/> applies its initial state
/// snapshot and updated in place on each subsequent state tick — never
/// replaced — so the bound
/// <see cref="System.Collections.ObjectModel.ObservableCollection{T}"/>
/// preserves row identity.
/// </para>
/// </remarks>
public sealed partial class CacheStatusRow : ObservableObject
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CacheStatusRow"/> class
    /// from the immutable engine-side state at seed time.
    /// </summary>
    /// <param name="name">
    /// The cache name; the dictionary key on <c>RefreshState.Caches</c>.
    /// Stays constant for the row's lifetime.
    /// </param>
    /// <param name="lastSuccess">
    /// Most recent successful run, or <see langword="null"/> if the cache has
    /// never succeeded.
    /// </param>
    /// <param name="lastAttempt">
    /// Most recent run attempt (success or failure), or
    /// <see langword="null"/> if never attempted.
    /// </param>
    /// <param name="lastError">
    /// Most recent failure message, or <see langword="null"/> if the last
    /// attempt succeeded.
    /// </param>
    public CacheStatusRow(string name, DateTimeOffset? lastSuccess, DateTimeOffset? lastAttempt, string? lastError)
    {
        // Writes the backing fields rather than the generated properties, so construction raises
        // no PropertyChanged and runs none of the On…Changed hooks. HasError still reads correctly
        // because it is computed on each get.
        Name = name;
        _lastSuccess = lastSuccess;
        _lastAttempt = lastAttempt;
        _lastError = lastError;
    }

    /// <summary>Gets the cache name; immutable after construction.</summary>
    public string Name { get; }

    /// <summary>
    /// Gets the most recent successful run, or <see langword="null"/> if the
    /// cache has never succeeded.
    /// </summary>
    [ObservableProperty]
    private DateTimeOffset? _lastSuccess;

    /// <summary>
    /// Gets the most recent run attempt (success or failure), or
    /// <see langword="null"/> if never attempted.
    /// </summary>
    [ObservableProperty]
    private DateTimeOffset? _lastAttempt;

    /// <summary>
    /// Gets the most recent failure message, or <see langword="null"/> if the
    /// last attempt succeeded.
    /// </summary>
    [ObservableProperty]
    private string? _lastError;

    /// <summary>
    /// Gets a value indicating whether the last refresh attempt failed —
    /// i.e. <see cref="LastError"/> is non-null.
    /// </summary>
    /// <remarks>
    /// Recomputed whenever <see cref="LastError"/> changes (see the
    /// <see cref="OnLastErrorChanged"/> partial-method hook). A
    /// <see langword="true"/> value does NOT imply the cache holds no data:
    /// see <see cref="HasEverSucceeded"/> for the failed-refresh-with-cached-data
    /// distinction.
    /// </remarks>
    public bool HasError => LastError is not null;

    /// <summary>
    /// Gets a value indicating whether the cache has ever refreshed successfully, i.e.
    /// <see cref="LastSuccess"/> is non-null; with <see cref="HasError"/> it tells a failed refresh
    /// over cached data from a cache that never loaded.
    /// </summary>
    public bool HasEverSucceeded => LastSuccess is not null;

    /// <summary>
    /// Updates the row to reflect the engine's latest
    /// <c>RefreshState.Caches[Name]</c> snapshot.
    /// </summary>
    /// <param name="lastSuccess">New <see cref="LastSuccess"/>; may equal the prior value.</param>
    /// <param name="lastAttempt">New <see cref="LastAttempt"/>; may equal the prior value.</param>
    /// <param name="lastError">
    /// New <see cref="LastError"/>; pass <see langword="null"/> after a
    /// successful run to clear the prior error text.
    /// </param>
    /// <remarks>
    /// Each property setter short-circuits via ObservableProperty when the new
    /// value matches the current one, so the host can blindly re-seed on every
    /// tick without inducing collection-wide rebinds in the dashboard.
    /// </remarks>
    public void Update(DateTimeOffset? lastSuccess, DateTimeOffset? lastAttempt, string? lastError)
    {
        // Each assignment raises its own change event, so bindings can briefly see the new
        // LastSuccess beside the old LastError. HasError is announced only after LastError is
        // written.
        LastSuccess = lastSuccess;
        LastAttempt = lastAttempt;
        // Any non-null text counts as an error, the empty string included: HasError is true for ""
        // and only null clears it.
        LastError = lastError;
    }

    /// <summary>
    /// Notifies dependent bindings that <see cref="HasEverSucceeded"/> may have
    /// flipped in lockstep with the underlying <see cref="LastSuccess"/>
    /// change.
    /// </summary>
    /// <param name="value">The new <see cref="LastSuccess"/> value (unused).</param>
    partial void OnLastSuccessChanged(DateTimeOffset? value)
    {
        // Raised for every actual LastSuccess change, not only on a null/non-null transition. The
        // generator skips this hook when the value is unchanged.
        OnPropertyChanged(nameof(HasEverSucceeded));
    }

    /// <summary>
    /// Notifies dependent bindings that <see cref="HasError"/> may have
    /// flipped in lockstep with the underlying <see cref="LastError"/>
    /// change.
    /// </summary>
    /// <param name="value">The new <see cref="LastError"/> value (unused).</param>
    /// <remarks>
    /// <see cref="HasError"/> is derived from <see cref="LastError"/>, which
    /// puts it outside the source generator's automatic property-change
    /// dispatch. Firing <c>OnPropertyChanged(nameof(HasError))</c> here keeps
    /// the visible error indicator in sync without the caller having to
    /// remember to signal it.
    /// </remarks>
    partial void OnLastErrorChanged(string? value)
    {
        // Runs only when LastError really changes, so a repeated identical error message raises
        // nothing for HasError.
        OnPropertyChanged(nameof(HasError));
    }
}
