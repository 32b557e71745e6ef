namespace Mimebex.XllExpress.Module.ContentRefresh;

/// <summary>
/// Snapshot of the background content-refresh loop exposed via
/// <see cref="IContentRefreshService.State"/>. One emission per cache
/// transition keeps the panel responsive without polling.
/// </summary>
/// <param name="Caches">Per-cache refresh history keyed by
/// <see cref="Mimebex.XllExpress.DataSources.IRefreshableContentCache.Name"/>.</param>
/// <param name="LastCycleCompletedAt">Wall-clock time the service finished a
/// full iteration across every cache. <c>null</c> until the first cycle
/// completes.</param>
/// <param name="NextCycleAt">Wall-clock time the polling loop will start its
/// next cycle (after the configured wait). Surfaced to the panel so users see
/// "Next check ~X" during the idle window.
/// <c>null</c> before the first <c>SetNextCycleAt</c> call and after the loop
/// has shut down.</param>
public sealed record RefreshState(
    IReadOnlyDictionary<string, CacheRefreshState> Caches,
    DateTimeOffset? LastCycleCompletedAt,
    DateTimeOffset? NextCycleAt)
{
    /// <summary>The current phase of the refresh cycle. Nothing sets it yet.</summary>
    public string Phase { get; init; } = string.Empty;

    /// <summary>Set by nothing yet; kept from the other declaration of this record.</summary>
    public DateOnly Iterator { get; init; }
}
