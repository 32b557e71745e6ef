using System;
using System.Security.Cryptography;

namespace Mimebex.Licensing.Contracts;

/// <summary>
/// A signing key pair labelled with its key id (<c>kid</c>).
///
/// <para>Generate a fresh ECDSA P-256 keypair for a <c>kid</c>:</para>
/// <code>
/// var key = LicenseKeyPair.Generate("2026-07");
/// // PrivateKeyBase64 is the signing secret — keep it on the server;
/// // PublicKeyBase64 is safe to share with consumers.
/// </code>
/// </summary>
public sealed record LicenseKeyPair
{
    /// <summary>The key id this pair is labelled with.</summary>
    public required string Kid { get; init; }

    /// <summary>PKCS#8 private key, base64.</summary>
    public required string PrivateKeyBase64 { get; init; }

    /// <summary>SubjectPublicKeyInfo public key, base64. Safe to share.</summary>
    public required string PublicKeyBase64 { get; init; }

    /// <summary>
    /// Generates a fresh ECDSA P-256 key pair and exports it as a base64 PKCS#8
    /// private key and a base64 SubjectPublicKeyInfo public key.
    /// </summary>
    /// <remarks>
    /// The key material is cryptographically random: every call yields a different pair.
    /// </remarks>
    /// <returns>A new key pair labeled with the specified <paramref name="kid"/>.</returns>
    public static LicenseKeyPair Generate(string kid)
    {
        // A blank kid throws before any key is created.
        ArgumentException.ThrowIfNullOrWhiteSpace(kid);

        // The key is disposed after export; only the base64 strings outlive this call.
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        return new()
        {
            Kid = kid,
            PrivateKeyBase64 = Convert.ToBase64String(key.ExportPkcs8PrivateKey()),
            PublicKeyBase64 = Convert.ToBase64String(key.ExportSubjectPublicKeyInfo()),
        };
    }

    /// <summary>
    /// Imports an ECDSA private key from its base64-encoded PKCS#8 PrivateKeyInfo structure.
    /// </summary>
    /// <param name="privateKeyBase64">The base64-encoded PKCS#8 PrivateKeyInfo structure.</param>
    /// <returns>An ECDSA instance that represents the imported key.</returns>
    /// <exception cref="CryptographicException">The PKCS#8 structure has trailing bytes or is invalid.</exception>
    public static ECDsa ImportPrivateKey(string privateKeyBase64)
    {
        var key = Decode(privateKeyBase64, "PKCS#8 private key");
        // The curve comes from the imported blob; nothing here requires P-256.
        var result = ECDsa.Create();
        try
        {
            // Import errors throw CryptographicException. The catch below disposes the key before
            // rethrowing.
            result.ImportPkcs8PrivateKey(key, out int read);
            RequireFullyConsumed(read, key.Length, "PKCS#8 private key");
        }
        catch
        {
            // A failed import must not leak the created key handle.
            result.Dispose();
            throw;
        }

        return result;
    }

    /// <summary>
    /// Imports an ECDSA public key from its base64-encoded subject public key info (SPKI)
    /// representation, for verification only.
    /// </summary>
    /// <param name="publicKeyBase64">The base 64-encoded SPKI representation.</param>
    /// <returns>A new ECDSA key containing the public key imported from an SPKI representation.</returns>
    /// <exception cref="CryptographicException">The SPKI structure has trailing bytes or is invalid.</exception>
    public static ECDsa ImportPublicKey(string publicKeyBase64)
    {
        var key = Decode(publicKeyBase64, "SubjectPublicKeyInfo public key");
        var ecdsa = ECDsa.Create();
        try
        {
            ecdsa.ImportSubjectPublicKeyInfo(key, out int read);
            RequireFullyConsumed(read, key.Length, "SubjectPublicKeyInfo public key");
        }
        catch
        {
            // A failed import must not leak the created key handle.
            ecdsa.Dispose();
            throw;
        }

        return ecdsa;
    }

    private static byte[] Decode(string material, string what)
    {
        // A null or blank value throws ArgumentException, not CryptographicException.
        ArgumentException.ThrowIfNullOrWhiteSpace(material);

        try
        {
            return Convert.FromBase64String(material);
        }
        catch (FormatException ex)
        {
            // Invalid base64 surfaces as a CryptographicException, not a FormatException.
            throw new CryptographicException(
                $"License signing key is not valid base64 ({what}).", ex);
        }
    }

    // .NET's ImportPkcs8PrivateKey / ImportSubjectPublicKeyInfo succeed on a valid ASN.1
    // structure (DER) even when it is followed by trailing bytes — the `read` out-param
    // reports how much it consumed. Reject the blob unless it consumed all of it, so a
    // supplied key must be exactly one valid structure and nothing more.
    private static void RequireFullyConsumed(int read, int length, string what)
    {
        // For example, a blob of 93 bytes of which 91 are read reports 2 trailing bytes.
        if (read != length)
        {
            throw new CryptographicException(
                $"License signing key has {length - read} trailing byte(s) after the {what}.");
        }
    }
}
