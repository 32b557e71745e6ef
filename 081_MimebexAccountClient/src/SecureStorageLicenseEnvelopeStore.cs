using System.Text.Json;
using Microsoft.Extensions.Options;
using Mimebex.Licensing.Contracts;
using Mimebex.SecureStorage;

namespace Mimebex.Account.Client;

/// <summary>
/// Production <see cref="ILicenseEnvelopeStore"/> implementation backed by
/// <see cref="ISecureStore"/> (t76 SecureStorage lib). The envelope is
/// JSON-serialized and stored under a per-product key so multi-product
/// coexistence on a single machine doesn't collide.
/// </summary>
/// <remarks>
/// Single-blob design: every "save" overwrites the prior envelope. The host
/// that wants history (e.g. M1 License Dashboard's grace-period logic) can
/// keep its own log — this store's responsibility is "the current licence,
/// please don't lose it."
/// </remarks>
public sealed class SecureStorageLicenseEnvelopeStore : ILicenseEnvelopeStore
{
    private readonly ISecureStore _store;
    private readonly string _storageKey;

    public SecureStorageLicenseEnvelopeStore(ISecureStore store, IOptions<Team76AccountClientOptions> options)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        ArgumentNullException.ThrowIfNull(options);

        var productId = options.Value.ProductId;
        // Whitespace-only counts as missing. The check runs when the store is constructed, so a
        // host without a ProductId fails at resolve time rather than on the first load or save.
        if (string.IsNullOrWhiteSpace(productId))
        {
            throw new ArgumentException(
                "Team76AccountClientOptions.ProductId is required to key the license envelope.",
                nameof(options));
        }

        // Each product gets its own key so a t76 licence and (hypothetical)
        // other product's licence don't collide.
        _storageKey = $"{productId}:license-envelope";
    }

    /// <inheritdoc />
    public async Task<LicenseEnvelope?> LoadAsync(CancellationToken ct = default)
    {
        var blob = await _store.ReadAsync(_storageKey, ct).ConfigureAwait(false);
        // A missing entry and a zero-length entry both mean "no licence yet", and no parse is
        // attempted for either.
        if (blob is null || blob.Length == 0) return null;

        try
        {
            // Unlike the token store, a blob that cannot be parsed becomes null here rather than
            // an exception. A stored JSON null also yields null.
            return JsonSerializer.Deserialize<LicenseEnvelope>(blob);
        }
        catch (JsonException)
        {
            // Corrupt or stale-shape blob — treat as no envelope. The host's UI
            // shouldn't bomb on a botched write; re-running activation is the
            // natural recovery path.
            return null;
        }
    }

    /// <inheritdoc />
    public Task SaveAsync(LicenseEnvelope envelope, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(envelope);
        // The whole envelope replaces whatever was stored under the per-product key, so only the
        // latest save survives.
        var json = JsonSerializer.SerializeToUtf8Bytes(envelope);
        return _store.WriteAsync(_storageKey, json, ct);
    }
}
