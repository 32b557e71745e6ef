namespace Mimebex.XllExpress.Module.ProductFeedback.Contracts;

/// <summary>
/// Resolved telemetry configuration.
/// Does not contain the saved user's enabled/disabled preference.
/// </summary>
public interface IFeedbackConfiguration
{
    string ApplicationInsightsConnectionString { get; }
    string ProductName { get; }
    string ProductVersion { get; }
    /// <summary>
    /// A default only, so it may differ from what the user has chosen.
    /// </summary>
    bool DefaultEnabled { get; }
}
