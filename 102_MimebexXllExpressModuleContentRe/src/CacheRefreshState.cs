namespace Mimebex.XllExpress.Module.ContentRefresh;

/// <summary>
/// Immutable per-cache refresh state: the cache name, the most recent
/// successful run, the most recent attempt and the most recent failure
/// message, if any.
/// </summary>
public sealed record CacheRefreshState(
    string Name,
    DateTimeOffset? LastSuccess,
    DateTimeOffset? LastAttempt,
    string? LastError);
