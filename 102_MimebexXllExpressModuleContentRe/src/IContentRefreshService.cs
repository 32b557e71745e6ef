namespace Mimebex.XllExpress.Module.ContentRefresh;

/// <summary>
/// Service contract for the content-refresh dashboard panel.
/// <see cref="State"/> is the reactive projection of runtime cycle state.
/// </summary>
public interface IContentRefreshService
{
    /// <summary>
    /// Triggers a refresh cycle for all caches.
    /// </summary>
    Task RefreshAllAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Reactive projection of runtime cycle state.
    /// </summary>
    IObservable<RefreshState> State { get; }

    /// <summary>
    /// Sets the absolute time of the next scheduled cycle. Pass
    /// <see langword="null"/> to clear the prediction.
    /// </summary>
    void SetNextCycleAt(DateTimeOffset? nextCycleAt);
}
