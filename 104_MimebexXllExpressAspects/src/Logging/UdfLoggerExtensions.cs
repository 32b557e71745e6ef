/*
 * Wraps the UDF log events in delegates built once by LoggerMessage.Define, so each call only
 * fills in the arguments and skips template parsing. Event ids 3000 to 3002 cover single
 * executions, errors and exceptions, and 3010 and 3011 cover session and cache summaries. UdfError
 * passes its message through Trim, which keeps each log entry on one line and bounded in length.
 */
using Microsoft.Extensions.Logging;

namespace Mimebex.XllExpress.Aspects.Logging;

/// <summary>
/// High-performance logging extensions using predefined LoggerMessage delegates for UDF aspects.
/// </summary>
internal static class UdfLoggerExtensions
{
    // Upper bound for a logged error message; longer messages are truncated.
    internal const int MaxMessageLength = 200;

    /// <summary>
    /// Every delegate takes an exception as its last argument; the wrappers pass null except
    /// UdfException.
    /// </summary>
    private static readonly Action<ILogger, string, long, Exception> _udfExecuted =
        LoggerMessage.Define<string, long>(
            LogLevel.Debug,
            new EventId(3000, nameof(UdfExecuted)),
            "UDF executed: Function={FunctionName}, DurationMs={DurationMs}");

    private static readonly Action<ILogger, string, string, string, Exception> _udfError =
        LoggerMessage.Define<string, string, string>(
            LogLevel.Warning,
            new EventId(3001, nameof(UdfError)),
            "UDF error: Function={FunctionName}, ErrorType={ErrorType}, Message={Message}");

    private static readonly Action<ILogger, string, Exception> _udfException =
        LoggerMessage.Define<string>(
            LogLevel.Error,
            new EventId(3002, nameof(UdfException)),
            "UDF exception: Function={FunctionName}");

    private static readonly Action<ILogger, int, Exception> _udfSessionSummary =
        LoggerMessage.Define<int>(
            LogLevel.Information,
            new EventId(3010, nameof(UdfSessionSummary)),
            "UDF session summary: TotalFunctions={TotalFunctions}");

    /// <summary>
    /// The P2 format prints HitRate as a percentage with two decimals, so 0.8532 appears as roughly
    /// 85.32%.
    /// </summary>
    private static readonly Action<ILogger, long, long, double, Exception> _udfCacheStatistics =
        LoggerMessage.Define<long, long, double>(
            LogLevel.Information,
            new EventId(3011, nameof(UdfCacheStatistics)),
            "UDF cache statistics: Hits={CacheHits}, Misses={CacheMisses}, HitRate={HitRate:P2}");

    public static void UdfExecuted(this ILogger logger, string functionName, long durationMs) =>
        _udfExecuted(logger, functionName, durationMs, null);

    /// <summary>
    /// Only the message is trimmed; the function name and error type are logged as given.
    /// </summary>
    public static void UdfError(this ILogger logger, string functionName, string errorType, string message) =>
        _udfError(logger, functionName, errorType, Trim(message), null);

    private static string Trim(string message)
    {
        // Null and empty messages both log as an empty string.
        if (string.IsNullOrEmpty(message))
            return string.Empty;

        // Line breaks become spaces so that a multi-line exception message stays on one log line.
        var msg = message.ReplaceLineEndings(" ");
        // A 250-character message becomes its first 200 characters plus one ellipsis character,
        // 201 in total; a message of exactly 200 characters is kept whole.
        return msg.Length > MaxMessageLength ? msg[..MaxMessageLength] + "…" : msg;
    }

    /// <summary>
    /// The exception is the delegate's exception argument, so providers receive the full exception
    /// object and not just its text.
    /// </summary>
    public static void UdfException(this ILogger logger, string functionName, Exception ex) =>
        _udfException(logger, functionName, ex);

    public static void UdfSessionSummary(this ILogger logger, int totalFunctions) =>
        _udfSessionSummary(logger, totalFunctions, null);

    public static void UdfCacheStatistics(this ILogger logger, long hits, long misses, double hitRate) =>
        _udfCacheStatistics(logger, hits, misses, hitRate, null);
}
