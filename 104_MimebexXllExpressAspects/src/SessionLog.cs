using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.XllExpress.Aspects.Logging;

namespace Mimebex.XllExpress.Aspects;

/// <summary>
/// Provides static methods for logging user defined function activity.
/// </summary>
public static class SessionLog
{
    /// <summary>
    /// Target <see cref="ILogger"/> for the session summary events. Initialised to
    /// <see cref="NullLogger.Instance"/> and replaced through
    /// <see cref="LoggerManager.Initialize"/>.
    /// </summary>
    internal static ILogger Logger { get; set; } = NullLogger.Instance;

    /// <summary>
    /// Thread-safe dictionary of call counts per function name.
    /// </summary>
    private static readonly ConcurrentDictionary<string, int> _functionCallCounts = new();

    #region Cache Metrics

    /// <summary>
    /// Thread-safe counter for IXllAsyncCache cache hits.
    /// </summary>
    private static long _cacheHits = 0;

    /// <summary>
    /// Thread-safe counter for IXllAsyncCache cache misses.
    /// </summary>
    private static long _cacheMisses = 0;

    /// <summary>
    /// Increments the cache hits counter.
    /// </summary>
    public static void IncrementCacheHits() => Interlocked.Increment(ref _cacheHits);

    /// <summary>
    /// Increments the cache misses counter.
    /// </summary>
    public static void IncrementCacheMisses() => Interlocked.Increment(ref _cacheMisses);

    /// <summary>
    /// Gets the current cache hits count.
    /// </summary>
    /// <returns>The number of cache hits.</returns>
    public static long GetCacheHits() => Interlocked.Read(ref _cacheHits);

    /// <summary>
    /// Gets the current cache misses count.
    /// </summary>
    /// <returns>The number of cache misses.</returns>
    public static long GetCacheMisses() => Interlocked.Read(ref _cacheMisses);

    /// <summary>
    /// Gets the cache hit rate as a percentage.
    /// </summary>
    /// <returns>Hit rate as a value between 0.0 and 1.0.</returns>
    public static double GetCacheHitRate()
    {
        // For example, 3 hits and 1 miss give 0.75. With nothing recorded the total is 0, and the
        // guard returns 0.0 instead of NaN.
        long hits = GetCacheHits();
        long misses = GetCacheMisses();
        long total = hits + misses;
        return total == 0 ? 0.0 : (double)hits / total;
    }

    #endregion Cache Metrics

    /// <summary>
    /// Increment the count for a function. Thread-safe.
    /// </summary>
    /// <param name="functionName">Function name.</param>
    public static void IncrementUdfCall(string functionName)
    {
        // Null or empty names are counted together under "Unknown" instead of failing on a null
        // key.
        var key = string.IsNullOrEmpty(functionName) ? "Unknown" : functionName;
        // checked makes a count past int.MaxValue throw OverflowException instead of wrapping to a
        // negative value.
        _functionCallCounts.AddOrUpdate(key, 1, (_, current) => checked(current + 1));
    }

    /// <summary>
    /// Logs a summary of UDF session statistics including function call counts and cache metrics.
    /// </summary>
    public static void LogUdfSummary()
    {
        // This is the number of distinct function names, not total calls.
        var functionsCount = _functionCallCounts.Count;
        if (functionsCount > 0)
        {
            Logger.UdfSessionSummary(functionsCount);
        }

        // Log cache statistics
        var cacheHits = GetCacheHits();
        var cacheMisses = GetCacheMisses();
        // Nothing is logged for a session with no cache traffic.
        if (cacheHits > 0 || cacheMisses > 0)
        {
            Logger.UdfCacheStatistics(cacheHits, cacheMisses, GetCacheHitRate());
        }
    }

    /// <summary>
    /// Gets a snapshot of the current function call counts for analysis.
    /// </summary>
    /// <returns>A copy of the current function call counts.</returns>
    public static IReadOnlyDictionary<string, int> GetFunctionCallCountsSnapshot()
    {
        // A copy taken now; later increments do not show up in the returned dictionary.
        return new Dictionary<string, int>(_functionCallCounts);
    }

    /// <summary>
    /// Reset state (useful for testing).
    /// </summary>
    public static void Reset()
    {
        _functionCallCounts.Clear();
        // Interlocked.Exchange keeps the 64-bit reset atomic with respect to concurrent
        // Interlocked increments.
        Interlocked.Exchange(ref _cacheHits, 0);
        Interlocked.Exchange(ref _cacheMisses, 0);
    }
}
