/*
 * Holds the logging settings that TelemetryModule reads at startup. They are init-only values
 * behind a read-only interface, so they are fixed once the object is built.
 */
namespace Mimebex.XllExpress.Module.Telemetry;

public interface ITelemetryConfiguration
{
    string LogsDirectory { get; }
    string DefaultLoggerName { get; }
    string AppVersion { get; }
    string InstallDate { get; }
    string InstallationId { get; }
    string ApplicationInsightsConnectionString { get; }
    bool TelemetryEnabled { get; }
}

public sealed class TelemetryConfiguration : ITelemetryConfiguration
{
    public string LogsDirectory { get; init; } = string.Empty;

    public string DefaultLoggerName { get; init; } = string.Empty;

    public string AppVersion { get; init; } = string.Empty;

    public string InstallDate { get; init; } = string.Empty;

    public string InstallationId { get; init; } = string.Empty;

    /// <summary>
    /// An empty or whitespace-only value makes TelemetryModule skip the Application Insights
    /// provider.
    /// </summary>
    public string ApplicationInsightsConnectionString { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so when the flag is unset, the connection string alone decides.
    /// </summary>
    public bool TelemetryEnabled { get; init; } = true;
}
