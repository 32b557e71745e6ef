using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Security.Cryptography;

namespace Mimebex.Licensing.Contracts;

/// <summary>
/// Signs and verifies a <see cref="LicenseEnvelope"/> offline with ECDSA P-256 /
/// SHA-256. The private key signs; the public key verifies.
///
/// <para>Signing:</para>
/// <list type="number">
///   <item><description>Normalize the timestamps to round-trip ISO-8601 UTC
///   (<c>"O"</c> format) and the email to its raw string form.</description></item>
///   <item><description>Serialize the envelope into a canonical JSON document
///   with object keys emitted in ASCII (lexicographic) order and no
///   whitespace: <c>{claims, email, expires_at, issued_at}</c>. The
///   <c>signature</c> field is NOT included — it's the thing being computed
///   here.</description></item>
///   <item><description>Sign those UTF-8 bytes with ECDSA P-256 / SHA-256,
///   IEEE P1363 fixed-field format. Base64url-encode the raw
///   <c>r ‖ s</c> into the <see cref="LicenseEnvelope.Signature"/> field,
///   stripping any <c>=</c> padding.</description></item>
/// </list>
///
/// <para>Verification, in order:</para>
/// <list type="number">
///   <item><description>A missing envelope or claims map →
///   <see cref="EnvelopeRejectionReason.Malformed"/>; an empty signature →
///   <see cref="EnvelopeRejectionReason.SignatureMismatch"/>.</description></item>
///   <item><description><c>IssuedAt</c> more than <see cref="ClockSkewTolerance"/>
///   in the future, or <c>utcNow ≥ ExpiresAt</c> →
///   <see cref="EnvelopeRejectionReason.Expired"/>.</description></item>
///   <item><description><c>Email</c> doesn't case-insensitively match one of the
///   verified emails →
///   <see cref="EnvelopeRejectionReason.EmailNotInVerifiedEmails"/>.</description></item>
///   <item><description>Re-compute the same canonical bytes, base64url-decode the
///   signature and verify it →
///   <see cref="EnvelopeRejectionReason.SignatureMismatch"/> on failure.</description></item>
///   <item><description><see cref="EnvelopeRejectionReason.Valid"/> otherwise.</description></item>
/// </list>
/// </summary>
public static class LicenseEnvelopeSigner
{
    /// <summary>
    /// For P-256 this is a fixed 64-byte r ‖ s. A DER-encoded signature does not verify in this
    /// format, so both sides must use the same format.
    /// </summary>
    private const DSASignatureFormat SignatureFormat =
        DSASignatureFormat.IeeeP1363FixedFieldConcatenation;

    /// <summary>
    /// How far in the future an envelope's <c>IssuedAt</c> may lie (server clock
    /// ahead of the validating machine) before <see cref="Verify"/> rejects it.
    /// </summary>
    public static readonly TimeSpan ClockSkewTolerance = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The hash must match on the signing and verifying sides, or every envelope fails with
    /// SignatureMismatch.
    /// </summary>
    private static readonly HashAlgorithmName SignatureHash = HashAlgorithmName.SHA256;

    /// <summary>
    /// Returns a new envelope and leaves the input untouched. The claims are copied, so later
    /// changes to the caller's dictionary do not alter the signed copy.
    /// </summary>
    public static LicenseEnvelope Sign(LicenseEnvelope envelope, ECDsa privateKey)
    {
        ArgumentNullException.ThrowIfNull(envelope);
        ArgumentNullException.ThrowIfNull(privateKey);

        var signable = BuildCanonicalBytes(envelope);
        var rawSignature = privateKey.SignData(signable, SignatureHash, SignatureFormat);

        return new LicenseEnvelope
        {
            Email = envelope.Email,
            IssuedAt = envelope.IssuedAt,
            ExpiresAt = envelope.ExpiresAt,
            Claims = envelope.Claims is null ? new() : new(envelope.Claims),
            Signature = Base64UrlEncode(rawSignature),
        };
    }

    public static EnvelopeRejectionReason Verify(
        LicenseEnvelope? envelope,
        IReadOnlyList<string>? verifiedEmails,
        DateTime utcNow,
        ECDsa publicKey)
    {
        // A missing key is a caller error and throws. A missing or bad envelope is reported as a
        // rejection reason instead.
        ArgumentNullException.ThrowIfNull(publicKey);

        if (envelope is null) return EnvelopeRejectionReason.Malformed;
        if (envelope.Claims is null) return EnvelopeRejectionReason.Malformed;
        // An empty signature is reported as a mismatch, not as Malformed.
        if (string.IsNullOrEmpty(envelope.Signature)) return EnvelopeRejectionReason.SignatureMismatch;

        // A slightly future-dated envelope is clock drift, not tampering: a
        // server whose clock runs ahead stamps IssuedAt after this machine's
        // utcNow. Drift within the tolerance passes; anything further ahead is
        // rejected.
        if (envelope.IssuedAt > utcNow + ClockSkewTolerance)
        {
            // There is no separate reason for future-dated envelopes. For example, with utcNow at
            // 12:00, an IssuedAt of 12:05 passes and one of 12:05:01 is rejected.
            return EnvelopeRejectionReason.Expired;
        }

        // The bound is exclusive: at exactly ExpiresAt the envelope is already expired. DateTime
        // comparison ignores Kind, so utcNow and ExpiresAt must both be UTC.
        if (utcNow >= envelope.ExpiresAt) return EnvelopeRejectionReason.Expired;

        // Checked before the (comparatively expensive) ECDsa verification —
        // an envelope for a different email is rejected regardless of
        // whether its signature is even well-formed. `verifiedEmails = null`
        // is rejected outright, exactly like an empty list.
        if (!IsEmailVerified(envelope.Email, verifiedEmails))
        {
            return EnvelopeRejectionReason.EmailNotInVerifiedEmails;
        }

        // A signature that cannot be decoded counts as a mismatch, not as Malformed.
        if (!TryBase64UrlDecode(envelope.Signature, out var rawSignature))
        {
            return EnvelopeRejectionReason.SignatureMismatch;
        }

        // The bytes are rebuilt from the received fields, so a change to any field, claim key or
        // claim value changes them.
        var signable = BuildCanonicalBytes(envelope);
        var valid = publicKey.VerifyData(signable, rawSignature, SignatureHash, SignatureFormat);
        return valid ? EnvelopeRejectionReason.Valid : EnvelopeRejectionReason.SignatureMismatch;
    }

    private static bool IsEmailVerified(string email, IReadOnlyList<string>? verifiedEmails)
    {
        // An empty email never matches, even when the list contains an empty string.
        if (string.IsNullOrEmpty(email)) return false;
        if (verifiedEmails is null || verifiedEmails.Count == 0) return false;

        foreach (var verified in verifiedEmails)
        {
            // The comparison is case-insensitive and independent of culture. A null entry in the
            // list never matches.
            if (string.Equals(verified, email, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Canonical signed bytes: a compact JSON string with object keys emitted
    /// in ASCII (lexicographic) order and no whitespace, containing exactly
    /// <c>claims</c>, <c>email</c>, <c>expires_at</c>, <c>issued_at</c> — the
    /// signature field is never included (it's what gets computed here).
    ///
    /// <para>The exact same logic runs on the signing side and in
    /// <see cref="Verify"/>, so the bytes reconstructed by the consumer
    /// must byte-for-byte match what was signed. It starts from a
    /// <see cref="JsonObject"/> and writes it with <see cref="WriteCanonical"/>,
    /// which emits every object's keys in ASCII lexicographic order
    /// recursively.</para>
    /// </summary>
    private static byte[] BuildCanonicalBytes(LicenseEnvelope envelope)
    {
        // The round-trip format keeps all seven fractional-second digits. Any transport that drops
        // sub-second precision changes the signed bytes.
        var issuedAt = envelope.IssuedAt.ToUniversalTime().ToString(
            "O", CultureInfo.InvariantCulture);
        var expiresAt = envelope.ExpiresAt.ToUniversalTime().ToString(
            "O", CultureInfo.InvariantCulture);

        var claimsObject = new JsonObject();
        // Dictionary order does not matter here; WriteCanonical sorts the keys.
        foreach (var pair in envelope.Claims)
        {
            // A null claim value becomes a JSON null.
            claimsObject[pair.Key] = pair.Value;
        }

        var root = new JsonObject
        {
            ["claims"] = claimsObject,
            ["email"] = envelope.Email,
            ["expires_at"] = expiresAt,
            ["issued_at"] = issuedAt,
        };

        // The writer is disposed, which flushes it, in the inner using block before ToArray.
        // Reading the buffer earlier could miss unflushed bytes.
        using var buffer = new MemoryStream();
        using (var writer = new Utf8JsonWriter(
                   buffer, new JsonWriterOptions { Indented = false, SkipValidation = false }))
        {
            // Escaping follows the writer's default encoder on both sides. Changing the encoder
            // changes the signed bytes for any non-ASCII or HTML-sensitive characters.
            WriteCanonical(root, writer);
        }

        return buffer.ToArray();
    }

    /// <summary>
    /// Writes a <see cref="JsonNode"/> with object keys emitted in ASCII
    /// (lexicographic) order, recursively. Arrays and scalar values are
    /// written in their natural order.
    /// </summary>
    private static void WriteCanonical(JsonNode? node, Utf8JsonWriter writer)
    {
        switch (node)
        {
            case null:
                writer.WriteNullValue();
                break;

            case JsonObject obj:
                writer.WriteStartObject();
                // StringComparer.Ordinal orders by UTF-16 code-unit value, which
                // matches ASCII byte order for ASCII keys; the explicit comparer
                // makes key order independent of the current culture.
                foreach (var pair in System.Linq.Enumerable.OrderBy(
                             obj, static p => p.Key, StringComparer.Ordinal))
                {
                    writer.WritePropertyName(pair.Key);
                    WriteCanonical(pair.Value, writer);
                }

                writer.WriteEndObject();
                break;

            case JsonArray arr:
                writer.WriteStartArray();
                foreach (var item in arr)
                {
                    WriteCanonical(item, writer);
                }

                writer.WriteEndArray();
                break;

            case JsonValue:
                // Scalars are written exactly as stored, including the writer's escaping.
                node.WriteTo(writer);
                break;
        }
    }

    /// <summary>
    /// Base64url without padding. A 64-byte signature gives 88 base64 characters ending in "==",
    /// which become 86 once the padding is trimmed.
    /// </summary>
    private static string Base64UrlEncode(byte[] value) =>
        Convert.ToBase64String(value)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');

    private static bool TryBase64UrlDecode(string value, out byte[] decoded)
    {
        var base64 = value.Replace('-', '+').Replace('_', '/');
        // A remainder of 1 can never come from valid base64. A remainder of 2 or 3 means that many
        // padding characters were stripped, e.g. 86 characters leaves 2 and gets "==".
        var padding = base64.Length % 4;

        if (padding == 2)
        {
            base64 += "==";
        }
        else if (padding == 3)
        {
            base64 += "=";
        }
        else if (padding != 0)
        {
            decoded = [];
            return false;
        }

        try
        {
            // This still rejects characters outside the base64 alphabet, which then count as a
            // signature mismatch.
            decoded = Convert.FromBase64String(base64);
            return true;
        }
        catch (FormatException)
        {
            decoded = [];
            return false;
        }
    }
}
