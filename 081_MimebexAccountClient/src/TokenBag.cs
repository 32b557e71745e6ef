using System.Text.Json.Serialization;

namespace Mimebex.Account.Client;

/// <summary>
/// The bundle of tokens persisted per Account-Client <em>storage key</em>.
/// One entry per key (kept distinct per-env to avoid dev-token-against-prod-server
/// confusion).
/// <list type="bullet">
///   <item>
///     <description><c>access_token</c> — sent on every authenticated request as
///     <c>Authorization: Bearer ...</c>.</description>
///   </item>
///   <item>
///     <description><c>refresh_token</c> — long-lived; used only by
///     <c>SilentRefreshAsync</c> when the access token has expired or is about to.</description>
///   </item>
///   <item>
///     <description><c>id_token</c> — informational; the Account Server validates the
///     access token, not the id token, so this is here for completeness.</description>
///   </item>
///   <item>
///     <description><c>expires_at_utc</c> — the access-token expiry. Account Client checks
///     this with a small buffer before each request and triggers silent refresh.</description>
///   </item>
/// </list>
/// </summary>
/// <remarks>
/// Host applications are responsible for secure persistence (OS keychain on each
/// OS, libsecret on Linux, etc.). Account Client deliberately does NOT pick a
/// persistence backend because every host has different threat models +
/// cross-platform constraints.
///
/// For convenience, t76 ships a platform-agnostic
/// <c>t76-secure-storage</c> library that hosts can register at startup;
/// t76 hosts can plug it via one of the shipped extensions in this lib
/// (<c>AddSecureTokenStore</c>).
///
/// If you implement
/// <see cref="ISecureTokenStore"/> against, e.g., a flat file, you're responsible
/// for encryption at rest.
/// </remarks>
public sealed record TokenBag(
    [property: JsonPropertyName("access_token")] string AccessToken,
    [property: JsonPropertyName("refresh_token")] string RefreshToken,
    [property: JsonPropertyName("id_token")] string IdToken,
    [property: JsonPropertyName("expires_at_utc")] DateTime ExpiresAtUtc);
