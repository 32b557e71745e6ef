namespace Mimebex.XllExpress.Module.ContentRefresh;

/// <summary>
/// Snapshot of the refresh cycle state: the current phase, the per-cache
/// states keyed by cache name, and the completion time of the last cycle and
/// the scheduled time of the next one.
/// </summary>
public sealed record RefreshState(
    string Phase,
    DateOnly Iterator,
    IReadOnlyDictionary<string, CacheRefreshState> Caches,
    DateTimeOffset? LastCycleCompletedAt,
    DateTimeOffset? NextCycleAt);
