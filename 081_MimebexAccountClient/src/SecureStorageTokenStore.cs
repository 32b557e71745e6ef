using System.Text.Json;
using Mimebex.SecureStorage;

namespace Mimebex.Account.Client;

/// <summary>
/// Production <see cref="ISecureTokenStore"/> implementation backed by
/// <see cref="ISecureStore"/> (t76 SecureStorage lib). The <see cref="TokenBag"/>
/// is JSON-serialized and stored as one entry per logical key (per env /
/// per product) so multi-environment coexistence works on a single machine.
/// </summary>
public sealed class SecureStorageTokenStore : ISecureTokenStore
{
    private readonly ISecureStore _store;

    public SecureStorageTokenStore(ISecureStore store)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
    }

    /// <inheritdoc />
    public async Task<TokenBag?> LoadAsync(string storageKey, CancellationToken ct = default)
    {
        // The key is checked before the backing store is called. The same check guards load, save
        // and delete, so a blank key never reaches the backing store.
        if (string.IsNullOrWhiteSpace(storageKey))
            throw new ArgumentException("storageKey is required", nameof(storageKey));

        var blob = await _store.ReadAsync(storageKey, ct).ConfigureAwait(false);
        // A missing or zero-length entry means "not signed in" and returns null without parsing.
        if (blob is null || blob.Length == 0) return null;

        try
        {
            // Parse failures are rethrown as InvalidOperationException with the JsonException as
            // inner, not swallowed. Callers must handle the exception to tell corruption apart
            // from an absent bag.
            return JsonSerializer.Deserialize<TokenBag>(blob);
        }
        catch (JsonException ex)
        {
            // Corruption isn't fatal — the user just needs to re-sign-in. Surface a
            // recognisable signal rather than a raw deserialise exception so the host's
            // UI can show "your token store got corrupted; please sign in again."
            throw new InvalidOperationException(
                $"Stored token bag for '{storageKey}' could not be deserialized — the format may be " +
                "from an incompatible lib version. Sign out (or delete the entry) and sign in again.",
                ex);
        }
    }

    /// <inheritdoc />
    public Task SaveAsync(string storageKey, TokenBag tokens, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(storageKey))
            throw new ArgumentException("storageKey is required", nameof(storageKey));
        ArgumentNullException.ThrowIfNull(tokens);

        // Saving replaces the entire bag under this key. No fields are merged with the previous
        // value.
        var bytes = JsonSerializer.SerializeToUtf8Bytes(tokens);
        return _store.WriteAsync(storageKey, bytes, ct);
    }

    /// <inheritdoc />
    public Task DeleteAsync(string storageKey, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(storageKey))
            throw new ArgumentException("storageKey is required", nameof(storageKey));

        return _store.DeleteAsync(storageKey, ct);
    }
}
