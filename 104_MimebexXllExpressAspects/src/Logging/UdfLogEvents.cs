namespace Mimebex.XllExpress.Aspects.Logging;

/// <summary>
/// Event ID ranges:
///   3000-3099  UDF execution events
///   3010-3019  Session events
/// </summary>
internal static class UdfLogEvents
{
    // UDF execution (3000-3099)
    public const int UdfExecuted    = 3000;
    public const int UdfError       = 3001;
    public const int UdfException   = 3002;
    public const int UdfCacheHit    = 3003;
    public const int UdfCacheMiss   = 3004;
    public const int UdfCacheCleared = 3005;

    // Session (3010-3019)
    public const int UdfSessionSummary   = 3010;
    /// <summary>
    /// Session ids lie inside the 3000-3099 execution range, so new execution events must skip
    /// 3010-3019.
    /// </summary>
    public const int UdfCacheStatistics  = 3011;
}
