/*
 * Registers the add-in's logging from an ITelemetryConfiguration that must already be in the
 * service collection when ConfigureServices runs. Serilog is added whenever that configuration
 * exists, and the Application Insights provider is added only when telemetry is enabled and a
 * connection string is given. Once the service provider exists, any ILoggerFactory it yields is
 * passed to LoggerManager, which is reset again at shutdown.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using Mimebex.ModuleExpress;
using Mimebex.Logging.AppInsight;
using Mimebex.Logging.Serilog;
using Mimebex.XllExpress.Aspects;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.XllExpress.Module.Telemetry;

/// <summary>
/// Single module that groups file / centralized logging sinks (Serilog) and the Application
/// Insights logging provider. Reads <see cref="ITelemetryConfiguration"/> from the services
/// collection.
/// </summary>
[AppModule(Id = Id, Name = "Telemetry", LoadOrder = 1)]
public sealed class TelemetryModule : ExcelModuleBase
{
    private const string Id = "Mimebex.XllExpress.HostServices.Telemetry";

    public override ModuleDescriptor Describe() => new()
    {
        Description = "Serilog file + Seq sinks and the Application Insights logging provider.",
    };

    public TelemetryModule(IAddinContext context) : base(context) { }

    public override void ConfigureServices(IServiceCollection services)
    {
        ITelemetryConfiguration? config =
            services.PeekInstance<ITelemetryConfiguration>();

        // No configuration provided — no-op.
        if (config is null) return;

        // Added regardless of TelemetryEnabled; the flag only gates Application Insights below.
        services.AddSerilogLogging(new SerilogLoggingOptions
        {
            LogsDirectory = config.LogsDirectory,
            AppVersion = config.AppVersion,
            InstallDate = config.InstallDate,
            InstallationId = config.InstallationId,
            DefaultLoggerName = config.DefaultLoggerName,
        });

        // Both conditions are required, and a whitespace-only connection string counts as absent.
        // For example, TelemetryEnabled set to true with "  " as the connection string registers
        // only Serilog.
        if (config.TelemetryEnabled
            && !string.IsNullOrWhiteSpace(config.ApplicationInsightsConnectionString))
        {
            services.AddApplicationInsightsLogging(new ApplicationInsightsLoggingOptions
            {
                ConnectionString = config.ApplicationInsightsConnectionString,
                AppVersion = config.AppVersion,
                InstallDate = config.InstallDate,
                InstallationId = config.InstallationId,
            });
        }
    }

    public override void Configure(IExcelKernelBuilder builder)
    {
        // Services-layer concern only.
    }

    // Hands the resolved ILoggerFactory, if any, to LoggerManager.
    public override void OnInitialized(IServiceProvider serviceProvider)
    {
        ILoggerFactory? factory = serviceProvider.GetService<ILoggerFactory>();
        if (factory is not null) LoggerManager.Initialize(factory);
    }

    /// <summary>
    /// Undoes the LoggerManager initialization done in OnInitialized.
    /// </summary>
    public override void OnShutdown() => LoggerManager.Reset();
}
