/*
 * Builds up a Serilog LoggerConfiguration through chained extension methods: fixed process
 * properties, optional install metadata from SerilogLoggingOptions, a daily rolling file sink and
 * an optional Seq sink. Each method changes the configuration it is given and returns it, so the
 * calls chain before CreateLogger. The public ConfigureEnrichments overload runs the private one
 * first, so the fixed properties are added whenever it is used.
 */
using Serilog;

using SerilogLevel = Serilog.Events.LogEventLevel;

namespace Mimebex.Logging.Serilog;

/// <summary>
/// Encapsulates Serilog configuration (minimum level, output templates, and enrichments).
/// Used to build the globally shared Serilog logger.
/// </summary>
public static class SerilogLoggerConfiguration
{
    /// <summary>Default output template for the file sink, including SessionId in the format.</summary>
    private const string DefaultOutputTemplate =
        "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] [{SessionId}] ({SourceContext}) {Message}{NewLine}{Exception}";

    /// <summary>
    /// Adds properties that are fixed once the logger is built, so every event from that logger
    /// carries the same values.
    /// </summary>
    private static LoggerConfiguration ConfigureEnrichments(this LoggerConfiguration configuration)
    {
        // A new GUID in "N" format is 32 hex digits with no hyphens, and taking the first 12 gives
        // a short id such as "3f2a9c01b7de". It is generated once per call, so each built logger
        // gets its own session value.
        var sessionId = Guid.NewGuid().ToString("N")[..12];

        configuration.Enrich.WithProperty("SessionId", sessionId);
        configuration.Enrich.WithProperty("OSVersion", Environment.OSVersion.VersionString);
        configuration.Enrich.WithProperty("Is64BitProcess", Environment.Is64BitProcess);
        configuration.Enrich.WithProperty("DebuggerIsAttached", System.Diagnostics.Debugger.IsAttached);

        return configuration;
    }

    /// <summary>
    /// Configures Serilog enrichments using the provided options.
    /// </summary>
    public static LoggerConfiguration ConfigureEnrichments(this LoggerConfiguration configuration, SerilogLoggingOptions options)
    {
        configuration.ConfigureEnrichments();

        // The null-conditional checks let options be null. Then none of the three optional
        // properties is added and only the fixed ones remain. Empty strings are skipped as well.
        if (!string.IsNullOrEmpty(options?.AppVersion))
            configuration.Enrich.WithProperty("AppVersion", options.AppVersion);
        if (!string.IsNullOrEmpty(options?.InstallDate))
            configuration.Enrich.WithProperty("InstallDate", options.InstallDate);
        if (!string.IsNullOrEmpty(options?.InstallationId))
            configuration.Enrich.WithProperty("InstallationId", options.InstallationId);

        return configuration;
    }

    public static LoggerConfiguration ConfigureFileSink(
        this LoggerConfiguration configuration,
        string logFilePath,
        string? outputTemplate = null)
    {
        // Only Information and above reaches the file, even when the logger minimum is Debug. A
        // new file starts each day, only the three most recent files are kept, and buffered writes
        // are flushed every second.
        configuration.WriteTo.File(
            path: logFilePath,
            restrictedToMinimumLevel: SerilogLevel.Information,
            outputTemplate: outputTemplate ?? DefaultOutputTemplate,
            rollingInterval: RollingInterval.Day,
            flushToDiskInterval: TimeSpan.FromSeconds(1),
            retainedFileCountLimit: 3);

        return configuration;
    }

    /// <summary>
    /// Adds the Seq sink. Sends Debug and above to the given Seq server.
    /// </summary>
    public static LoggerConfiguration ConfigureSeqSink(
        this LoggerConfiguration configuration,
        string serverUrl = "http://localhost:5341",
        string? apiKey = null)
    {
        // Debug and above is posted in batches of up to 1000 events, with the queue capped at
        // 100000 events and each event body at 262144 bytes (256 KiB). A null buffer file name
        // keeps pending events in memory rather than in a file on disk.
        configuration.WriteTo.Seq(
            serverUrl: serverUrl,
            restrictedToMinimumLevel: SerilogLevel.Debug,
            batchPostingLimit: 1000,
            apiKey: apiKey,
            bufferBaseFilename: null,
            bufferSizeLimitBytes: null,
            eventBodyLimitBytes: 262144,
            controlLevelSwitch: null,
            messageHandler: null,
            retainedInvalidPayloadsLimitBytes: null,
            queueSizeLimit: 100000,
            payloadFormatter: null,
            formatProvider: null);

        return configuration;
    }
}
