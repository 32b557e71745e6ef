using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Mimebex.Licensing.Contracts;

/// <summary>
/// The signed payload a deployed consumer app uses to decide whether its license is
/// genuine. The licensing service signs it; the consumer verifies it offline with the
/// bundled public key.
///
/// <para><see cref="Signature"/> is computed over the canonical JSON of
/// <see cref="Email"/>, <see cref="Claims"/>, <see cref="IssuedAt"/>, and
/// <see cref="ExpiresAt"/>, with keys emitted in ASCII (lexicographic) order and
/// recursively sorted — see <see cref="LicenseEnvelopeSigner"/>. The signature
/// itself is excluded from the signed payload.</para>
/// </summary>
public sealed class LicenseEnvelope
{
    [JsonPropertyName("email")]
    public string Email { get; init; } = string.Empty;

    /// <summary>
    /// A null map makes Verify return Malformed. Sign copies the entries into a new dictionary.
    /// </summary>
    [JsonPropertyName("claims")]
    public Dictionary<string, string> Claims { get; init; } = new();

    /// <summary>
    /// Keep Kind set to Utc. ToUniversalTime treats an Unspecified value as local time, so the
    /// canonical string would depend on the machine's time zone.
    /// </summary>
    [JsonPropertyName("issued_at")]
    public DateTime IssuedAt { get; init; }

    [JsonPropertyName("expires_at")]
    public DateTime ExpiresAt { get; init; }

    /// <summary>
    /// This field is never part of the signed bytes. It holds unpadded base64url.
    /// </summary>
    [JsonPropertyName("signature")]
    public string Signature { get; init; } = string.Empty;
}
