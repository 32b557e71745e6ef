namespace Mimebex.XllExpress.Aspects.Handlers;

using System.Diagnostics;
using ExcelDna.Registration;
using Logging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

/// <summary>
/// UDF execution handler that provides comprehensive logging.
/// Logs performance, errors, cache operations, and session statistics with cache/performance tracking.
/// </summary>
public sealed class LoggingHandler : FunctionExecutionHandler
{
    /// <summary>
    /// Gets the singleton instance of LoggingHandler.
    /// </summary>
    public static LoggingHandler Instance { get; } = new();

    /// <summary>
    /// Gets or sets the logger instance. Defaults to a no-op logger.
    /// </summary>
    internal static ILogger Logger { get; set; } = NullLogger.Instance;

    /// <summary>
    /// Instance-level context to avoid race conditions when multiple UDFs execute concurrently.
    /// </summary>
    private sealed class LoggingContext
    {
        /// <summary>
        /// The stopwatch starts when the context is created in OnEntry, so the elapsed time covers
        /// everything between OnEntry and OnExit.
        /// </summary>
        public Stopwatch Stopwatch { get; } = Stopwatch.StartNew();
        public string? ExceptionMessage { get; set; }
        public bool Success { get; set; } = true;
    }

    /// <summary>
    /// Other handlers that store values in the same Tag dictionary must use different keys, or they
    /// will overwrite this context.
    /// </summary>
    private const string ContextKey = "LoggingHandler.Context";

    private LoggingHandler()
    {
    }

    public override void OnEntry(FunctionExecutionArgs args)
    {
        var context = new LoggingContext();

        // Merge with existing tag if present (e.g., from CachingHandler)
        if (args.Tag is Dictionary<string, object> dict)
        {
            // An earlier context under the same key is replaced, so only the latest OnEntry is
            // timed.
            dict[ContextKey] = context;
        }
        else if (args.Tag is null)
        {
            args.Tag = new Dictionary<string, object>
            {
                [ContextKey] = context
            };
        }
        else
        {
            // If Tag is some other value, preserve it
            var newDict = new Dictionary<string, object>
            {
                ["_original"] = args.Tag,
                [ContextKey] = context
            };
            // A Tag of any other type is kept under "_original". Code that reads Tag afterwards
            // will find this dictionary, not its old value.
            args.Tag = newDict;
        }
    }

    public override void OnException(FunctionExecutionArgs args)
    {
        // Mark as failed and capture exception details
        var context = GetContext(args);
        if (context is not null)
        {
            // Setting Success to false stops OnExit from logging the execution time. The call is
            // still counted.
            context.Success = false;
            context.ExceptionMessage = args.Exception?.Message;
        }

        // Log error or exception based on whether it's a handled type
        if (args.Exception is not null && ErrorMappingHandler.ErrorMap.ContainsKey(args.Exception.GetType()))
        {
            // Handled error type - already converted to string, just log it
            Logger.UdfError(args.FunctionName, args.Exception.GetType().Name, args.Exception.Message);
        }
        else
        {
            // Unhandled exception - will generate #VALUE! to Excel
            Logger.UdfException(args.FunctionName, args.Exception);
        }
    }

    public override void OnExit(FunctionExecutionArgs args)
    {
        var context = GetContext(args);
        if (context is null)
        {
            // Without a context, for example when Tag was replaced after OnEntry, the call is
            // neither timed nor counted.
            return;
        }

        // Stop the stopwatch as soon as the UDF completes (before any post-processing)
        context.Stopwatch.Stop();
        // The time is truncated to whole milliseconds, so 0.9 ms is logged as 0.
        var elapsedMs = (long)context.Stopwatch.Elapsed.TotalMilliseconds;

        SessionLog.IncrementUdfCall(args.FunctionName);

        // Log execution time for successful calls
        if (context.Success)
        {
            Logger.UdfExecuted(args.FunctionName, elapsedMs);
        }
    }

    private static LoggingContext? GetContext(FunctionExecutionArgs args)
    {
        if (args.Tag is Dictionary<string, object> dict &&
            dict.TryGetValue(ContextKey, out var contextObj))
        {
            // If the key holds some other type, the result is null and the call is treated as
            // having no context.
            return contextObj as LoggingContext;
        }

        return null;
    }

}
