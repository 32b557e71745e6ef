/*
 * Registers a Serilog-backed logging pipeline from SerilogLoggingOptions. It creates the log
 * directory, builds one logger with the file sink and an optional Seq sink, assigns it to the
 * static Log.Logger and plugs it into Microsoft.Extensions.Logging. Disposal is left to a
 * SerilogLifetimeHandle singleton that is also hooked to process exit.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Serilog;

using SerilogLevel = Serilog.Events.LogEventLevel;

namespace Mimebex.Logging.Serilog;

/// <summary>
/// Extensions for registering Serilog with Microsoft.Extensions.Logging's IServiceCollection.
/// </summary>
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddSerilogLogging(
    this IServiceCollection services,
    SerilogLoggingOptions options)
    {
        if (options == null) throw new ArgumentNullException(nameof(options));

        // Ensure the log directory exists
        if (!string.IsNullOrEmpty(options.LogsDirectory) && !Directory.Exists(options.LogsDirectory))
            Directory.CreateDirectory(options.LogsDirectory);

        // Path for the Serilog file sink
        var logFilePath = Path.Combine(options.LogsDirectory ?? ".", "logfile.txt");

        // The logger minimum filters events before any sink sees them. For example, with
        // FileMinimumLevel set to Debug, Debug events reach Seq, but the file sink still drops
        // them. A null FileMinimumLevel falls back to Information.
        var loggerConfig = new LoggerConfiguration()
            .MinimumLevel.Is(ToSerilogLevel(options.FileMinimumLevel ?? GetDefaultMinimumLevel()))
            .Enrich.FromLogContext()
            .ConfigureEnrichments(options)
            .ConfigureFileSink(logFilePath);

        // Seq: explicit flag > automatic default
        if (options.EnableSeq ?? IsSeqEnabledByDefault())
        {
            // API key fallback: options value > environment variable
            var apiKey = options.SeqApiKey ?? Environment.GetEnvironmentVariable("SEQ_API_KEY");
            // Seq is added only when EnableSeq is true, because null falls back to
            // IsSeqEnabledByDefault, which returns false. A null key is passed on when neither the
            // option nor SEQ_API_KEY is set.
            loggerConfig.ConfigureSeqSink(options.SeqServerUrl, apiKey);
        }

        var serilogLogger = loggerConfig.CreateLogger();
        // Exposes the same logger through the static Log API for code outside dependency
        // injection.
        Log.Logger = serilogLogger;

        services.AddLogging(builder =>
        {
            // With dispose set to false, the logging factory does not dispose the shared logger,
            // so ownership stays with the lifetime handle.
            builder.AddSerilog(serilogLogger, dispose: false);

        });

        var lifetimeHandle = new SerilogLifetimeHandle(serilogLogger);

        // Disposing on ProcessExit flushes the sinks even if the service provider is never
        // disposed. The handle's _disposed flag turns a later Dispose from the container into a
        // no-op.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => lifetimeHandle.Dispose();
        services.AddSingleton(lifetimeHandle);

        return services;
    }

    private static LogLevel GetDefaultMinimumLevel() => LogLevel.Information;
    private static bool IsSeqEnabledByDefault() => false;

    /// <summary>
    /// Any level without a case here, such as LogLevel.None, maps to Information.
    /// </summary>
    private static SerilogLevel ToSerilogLevel(LogLevel logLevel) => logLevel switch
    {
        LogLevel.Trace => SerilogLevel.Verbose,
        LogLevel.Debug => SerilogLevel.Debug,
        LogLevel.Information => SerilogLevel.Information,
        LogLevel.Warning => SerilogLevel.Warning,
        LogLevel.Error => SerilogLevel.Error,
        LogLevel.Critical => SerilogLevel.Fatal,
        _ => SerilogLevel.Information,
    };
}
