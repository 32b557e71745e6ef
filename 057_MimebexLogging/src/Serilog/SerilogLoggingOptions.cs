using Microsoft.Extensions.Logging;

namespace Mimebex.Logging.Serilog;

/// <summary>
/// Options for configuring Serilog logging.
/// </summary>
public class SerilogLoggingOptions
{
    /// <summary>Application logs directory. Defaults to the current directory if not set.</summary>
    public string? LogsDirectory { get; set; }

    public string DefaultLoggerName { get; set; } = "Application";

    /// <summary>
    /// Each of these three is added as an enrichment property only when non-empty.
    /// </summary>
    public string? AppVersion { get; set; }
    public string? InstallDate { get; set; }
    public string? InstallationId { get; set; }

    /// <summary>Minimum level written to the log. Defaults to Information if not set.</summary>
    public LogLevel? FileMinimumLevel { get; set; }

    /// <summary>Whether to enable the Seq sink. Defaults to false if not set.</summary>
    public bool? EnableSeq { get; set; }

    /// <summary>
    /// Read only when Seq ends up enabled.
    /// </summary>
    public string SeqServerUrl { get; set; } = "http://localhost:5341";
    /// <summary>
    /// When null, AddSerilogLogging falls back to the SEQ_API_KEY environment variable.
    /// </summary>
    public string? SeqApiKey { get; set; }

    /// <summary>Default configuration.</summary>
    public static SerilogLoggingOptions Default => new();
}
