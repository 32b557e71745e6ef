using System;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.ApplicationInsights;

namespace Mimebex.Logging.AppInsight
{
    /// <summary>
    /// Extension methods for setting up Application Insights logging.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds Application Insights logging to the service collection.
        /// Logs are sent to Application Insights with connection string from options, event IDs preserved,
        /// and structured properties for easy querying. Enriches all telemetry with app version,
        /// session ID, OS version, and architecture via VelneBexTelemetryInitializer.
        /// </summary>
        public static IServiceCollection AddApplicationInsightsLogging(
            this IServiceCollection services,
            ApplicationInsightsLoggingOptions options)
        {
            // Options are checked here so a bad configuration fails at registration. Otherwise it
            // would fail later, when the configuration delegates run.
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            if (string.IsNullOrEmpty(options.ConnectionString))
                throw new ArgumentException(
                    "ConnectionString is required for Application Insights logging.",
                    nameof(options));

            // This configuration is read by the TelemetryClient registered below. The logger
            // provider builds its own configuration in the AddApplicationInsights delegate.
            services.Configure<TelemetryConfiguration>(config =>
            {
                config.ConnectionString = options.ConnectionString;
                config.TelemetryInitializers.Add(
                    new VelneBexTelemetryInitializer(options));
            });

            // The client is created on first resolve, after all Configure delegates have been
            // applied.
            services.AddSingleton(sp =>
            {
                var config = sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<TelemetryConfiguration>>().Value;
                return new TelemetryClient(config);
            });

            services.AddLogging(builder =>
            {
                builder.AddApplicationInsights(
                    config =>
                    {
                        config.ConnectionString = options.ConnectionString;
                        config.TelemetryInitializers.Add(
                            new VelneBexTelemetryInitializer(options));
                        // The conversion processor is registered only on the logger provider's
                        // configuration. Build is required for the chain to take effect.
                        config.TelemetryProcessorChainBuilder
                            .Use(next => new CustomEventsTelemetryProcessor(next))
                            .Build();
                    },
                    aiOptions =>
                    {
                        // Scope values become telemetry properties. Exceptions passed to log calls
                        // are sent as exception telemetry rather than traces.
                        aiOptions.IncludeScopes = true;
                        aiOptions.TrackExceptionsAsExceptionTelemetry = true;
                    });

                AddTelemetryFilters(builder, options.MinimumLevel);
            });

            return services;
        }

        /// <summary>
        /// Configures log level filters for Application Insights.
        /// </summary>
        internal static void AddTelemetryFilters(ILoggingBuilder builder, LogLevel minimumLevel)
        {
            // The empty category applies the minimum level to every category, for this provider
            // only. The more specific HttpClient rule below overrides it.
            builder.AddFilter<ApplicationInsightsLoggerProvider>("", minimumLevel);
            builder.AddFilter<ApplicationInsightsLoggerProvider>(
                "System.Net.Http.HttpClient", 
                LogLevel.Warning);  // Surface UDF network failures explicitly
        }

        /// <summary>
        /// Flushes telemetry to Application Insights.
        /// Call during shutdown for reliable at-exit telemetry.
        /// </summary>
        public static void FlushApplicationInsights(this IServiceProvider services)
        {
            // GetService returns null when no client is registered, so this does nothing without
            // Application Insights logging.
            var client = services.GetService<TelemetryClient>();
            if (client != null)
            {
                client.Flush();
                // Flush hands the buffered items to the channel, and the pause gives it time to
                // send them before the process exits.
                System.Threading.Thread.Sleep(1000);  // Background transmission window
            }
        }
    }
}
