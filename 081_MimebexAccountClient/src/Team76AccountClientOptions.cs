namespace Mimebex.Account.Client;

/// <summary>
/// Configuration for <see cref="AccountClient"/>. Surface need is intentionally small
/// — almost everything is discovered from <c>/.well-known/mimebex-config</c>.
/// </summary>
public sealed class Team76AccountClientOptions
{
    /// <summary>Configuration section name. Bind via
    /// <c>configuration.GetSection(Team76AccountClientOptions.SectionName)</c>.</summary>
    public const string SectionName = "Team76AccountClient";

    /// <summary>
    /// Base URL of the Account Server. Empty by default; set it via configuration
    /// for the target environment.
    /// </summary>
    public string ServerUrl { get; set; } = string.Empty;

    /// <summary>
    /// Product identifier registered with Clerk's JWT template. Used to resolve the
    /// per-env Clerk endpoints from <c>/.well-known/mimebex-config</c>. Conventionally
    /// <c>"t76"</c> / <c>"t76-dev"</c>; matches the server-side
    /// <c>Team76AccountServer:ClerkProductId</c> setting.
    /// </summary>
    public string ProductId { get; set; } = string.Empty;

    /// <summary>
    /// Absolute path to the user's t76 cache directory (the directory containing the
    /// <c>secret.key</c>). Surfaced here so the License Client's Sovereign-mode reader
    /// can locate the <c>secret.key</c> file independently of Core being present.
    /// </summary>
    public string? CacheDirectoryOverride { get; set; }
}
