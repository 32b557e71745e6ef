using System.Text.Json.Serialization;

namespace Mimebex.Account.Client;

/// <summary>
/// Contract for <c>/.well-known/mimebex-config</c>. Hosts implementing
/// <see cref="ILicenseVerificationKeys"/> can use this directly when reading the
/// well-known doc themselves.
/// </summary>
public sealed record WellKnownConfig
{
    /// <summary>Clerk instance authority URL (e.g. <c>https://abcdefgh1234.clerk.accounts.dev</c>).</summary>
    [JsonPropertyName("clerk_authority")]
    public string ClerkAuthority { get; init; } = string.Empty;

    /// <summary>Public OAuth client id (registered with Clerk; safe to publish).</summary>
    [JsonPropertyName("clerk_public_client_id")]
    public string ClerkPublicClientId { get; init; } = string.Empty;

    /// <summary>Ed25519 public keys this server has used to sign licence envelopes.</summary>
    [JsonPropertyName("license_signing_keys")]
    public SigningKeyEntry[] LicenseSigningKeys { get; init; } = Array.Empty<SigningKeyEntry>();

    /// <summary>Acceptable port range for the OAuth desktop redirect (e.g. <c>[53987,53997]</c>).</summary>
    [JsonPropertyName("callback_port_range")]
    public int[] CallbackPortRange { get; init; } = Array.Empty<int>();

    /// <summary>URL path the OAuth desktop callback binds to (typically <c>/callback/</c>).</summary>
    [JsonPropertyName("callback_path")]
    public string CallbackPath { get; init; } = "/callback/";

    /// <summary>Where the token bag should be stored on the host's keychain.</summary>
    [JsonPropertyName("token_storage_key")]
    public string TokenStorageKey { get; init; } = string.Empty;

    /// <summary>
    /// The product id the server will accept on appropriately issued tokens. t76
    /// hosts always send <c>X-Product-Id: t76</c> on licence requests; this field
    /// is also surfaced for hosts that prefer to set their own value.
    /// </summary>
    [JsonPropertyName("resolved_product_id")]
    public string ResolvedProductId { get; init; } = string.Empty;
}

/// <summary>
/// One Ed25519 verification-key entry as published under
/// <see cref="WellKnownConfig.LicenseSigningKeys"/>.
/// </summary>
public sealed record SigningKeyEntry
{
    /// <summary>
    /// Stable identifier for the signing key. Mirrors <c>LicenseEnvelope.Kid</c> on
    /// envelopes signed by this key, so verifiers can look up the right public key.
    /// </summary>
    [JsonPropertyName("kid")]
    public string Kid { get; init; } = string.Empty;

    /// <summary>Base64-encoded raw 32-byte Ed25519 public key.</summary>
    [JsonPropertyName("public_key")]
    public string PublicKey { get; init; } = string.Empty;
}
