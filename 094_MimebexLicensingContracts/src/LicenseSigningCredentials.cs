using System;
using System.Security.Cryptography;

namespace Mimebex.Licensing.Contracts;

/// <summary>
/// Server-side signing credentials for issuing offline licenses. Holds the
/// private key and exposes the matching public key (base64 SPKI) that
/// consumer apps use to verify envelopes.
/// </summary>
public sealed class LicenseSigningCredentials : IDisposable
{
    /// <summary>
    /// Owned by this instance and disposed with it.
    /// </summary>
    private readonly ECDsa _privateKey;
    private bool _disposed;

    private LicenseSigningCredentials(string kid, ECDsa privateKey)
    {
        Kid = kid;
        _privateKey = privateKey;
        // Derived once from the private key, so it always matches the key that signs.
        PublicKeyBase64 = Convert.ToBase64String(privateKey.ExportSubjectPublicKeyInfo());
    }

    public string Kid { get; }

    public string PublicKeyBase64 { get; }

    /// <summary>Loads a P-256 PKCS#8 private key (base64) with the given key id.</summary>
    /// <param name="kid">Key id matching an entry in the consumer's keyring.</param>
    /// <param name="privateKeyBase64">Base64 PKCS#8 private key.</param>
    public static LicenseSigningCredentials FromPrivateKey(string kid, string privateKeyBase64)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(kid);
        ArgumentException.ThrowIfNullOrWhiteSpace(privateKeyBase64);
        // Bad base64, trailing bytes or an invalid key surface here as CryptographicException.
        return new(kid, LicenseKeyPair.ImportPrivateKey(privateKeyBase64));
    }

    /// <summary>
    /// Creates an in-memory P-256 key pair for tests and local spikes. Production
    /// callers load a stored private key via <see cref="FromPrivateKey"/>.
    /// </summary>
    public static LicenseSigningCredentials Ephemeral(string kid)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(kid);
        // The key exists only in memory. Envelopes it signs verify only against this instance's
        // PublicKeyBase64.
        return new(kid, ECDsa.Create(ECCurve.NamedCurves.nistP256));
    }

    /// <summary>Signs an envelope; <see cref="LicenseEnvelope.Claims"/> should include <c>sig.kid</c>.</summary>
    public LicenseEnvelope Sign(LicenseEnvelope envelope)
    {
        // Signing after Dispose throws rather than using a released key.
        ObjectDisposedException.ThrowIf(_disposed, this);
        return LicenseEnvelopeSigner.Sign(envelope, _privateKey);
    }

    /// <summary>
    /// Safe to call repeatedly; only the first call releases the key.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _privateKey.Dispose();
    }
}
