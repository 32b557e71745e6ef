namespace Mimebex.XllExpress.Extensibility.Options;

/// <summary>
/// Configuration options for XllExpress services.
/// </summary>
public class XllExpressOptions
{
    /// <summary>
    /// Gets or sets the product name used in logging and identification.
    /// </summary>
    public string ProductName { get; set; } = "XllExpress Add-in";

    /// <summary>
    /// Gets or sets a value indicating whether to enable detailed diagnostic logging.
    /// </summary>
    public bool EnableDiagnosticLogging { get; set; } = false;

    /// <summary>
    /// Gets a default options instance.
    /// </summary>
    public static XllExpressOptions Default => new();
}
