using Microsoft.Extensions.Logging;
using Mimebex.XllExpress.Aspects.Handlers;

namespace Mimebex.XllExpress.Aspects;

/// <summary>
/// Static convenience for wiring the XLL's <see cref="ILoggerFactory"/> into the aspect classes.
/// Call once at startup, typically from the Excel-DNA add-in template's
/// <c>OnLoadCallback.cs</c>; the ESG does this for you.
/// </summary>
public static class LoggerManager
{
    /// <summary>
    /// Initialize both <see cref="SessionLog.Logger"/> and
    /// <see cref="LoggingHandler.Logger"/> from a single <see cref="ILoggerFactory"/>.
    /// If <paramref name="loggerFactory"/> is <see langword="null"/>, both loggers fall
    /// back to <see cref="Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance"/>.
    /// </summary>
    public static void Initialize(ILoggerFactory? loggerFactory)
    {
        // A null factory silences both loggers instead of leaving a previous factory's loggers in
        // place.
        if (loggerFactory == null)
        {
            Reset();
            return;
        }

        // The full type name becomes the log category, so filters can target each class
        // separately.
        SessionLog.Logger = loggerFactory.CreateLogger(typeof(SessionLog).FullName!);
        LoggingHandler.Logger = loggerFactory.CreateLogger(typeof(LoggingHandler).FullName!);
    }

    /// <summary>
    /// Replace both loggers with
    /// <see cref="Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance"/>.
    /// Useful in tests, or to silence everything at runtime.
    /// </summary>
    public static void Reset()
    {
        // The shared NullLogger instance makes later log calls do nothing rather than fail on a
        // null logger.
        SessionLog.Logger = Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
        LoggingHandler.Logger = Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
    }
}
