/*
 * Carries the telemetry settings behind IFeedbackConfiguration; required init-only properties must
 * all be set in the object initializer and cannot change afterwards.
 */
namespace Mimebex.XllExpress.Module.ProductFeedback.Contracts;

/// <summary>
/// Immutable telemetry configuration.
/// </summary>
public sealed class FeedbackConfiguration : IFeedbackConfiguration
{
    public required string ApplicationInsightsConnectionString { get; init; }
    public required string ProductName { get; init; }
    public required string ProductVersion { get; init; }
    /// <summary>
    /// Being required, it must be set explicitly even when false.
    /// </summary>
    public required bool DefaultEnabled { get; init; }
}
