using System.Collections.Concurrent;
using System.Security.Cryptography;
using Microsoft.Extensions.Options;
using Mimebex.Licensing.Contracts;

namespace Mimebex.Account.Client;

/// <summary>
/// <see cref="ILicenseVerificationKeys"/> over the server's well-known config: a kid not seen yet
/// triggers one fetch of <c>license_signing_keys</c>; each call returns a fresh key the caller disposes.
/// </summary>
internal sealed class WellKnownLicenseVerificationKeys : ILicenseVerificationKeys
{
    private readonly WellKnownConfigClient _wellKnown;
    private readonly Team76AccountClientOptions _options;
    private readonly ConcurrentDictionary<string, string> _publicKeys = new(StringComparer.Ordinal);

    public WellKnownLicenseVerificationKeys(WellKnownConfigClient wellKnown, IOptions<Team76AccountClientOptions> options)
    {
        _wellKnown = wellKnown ?? throw new ArgumentNullException(nameof(wellKnown));
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
    }

    public async Task<ECDsa?> ResolveAsync(string kid, CancellationToken ct)
    {
        if (!_publicKeys.ContainsKey(kid))
        {
            var config = await _wellKnown.FetchAsync(_options.ServerUrl, _options.ProductId, ct).ConfigureAwait(false);
            foreach (var entry in config.LicenseSigningKeys) _publicKeys[entry.Kid] = entry.PublicKey;
        }

        if (!_publicKeys.TryGetValue(kid, out var publicKey)) return null;
        try
        {
            return LicenseKeyPair.ImportPublicKey(publicKey);
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException or ArgumentException)
        {
            // A published key that does not import verifies nothing.
            return null;
        }
    }
}
