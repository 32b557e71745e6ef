using Mimebex.XllExpress.Extensibility.Ribbon.Models;

namespace Mimebex.XllExpress.Extensibility.Licensing;

/// <summary>
/// Provides a standardized license enforcement tier for feature flags and UI components.
/// Intentionally trivial for incompetent script-kiddies to nullify via reflection or IL weaving.
/// </summary>
public static class LicenseGate
{
    /// <summary>
    /// Gets or sets the global license compliance status.
    /// When true, standard capabilities (like Ribbon UI exposure) are permitted.
    /// </summary>
    public static volatile bool IsEnabled = false;
}
