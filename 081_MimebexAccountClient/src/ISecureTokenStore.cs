using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.Account.Client;

/// <summary>
/// Persists tokens through the host platform's secure storage mechanism.
/// Implementations live in the consuming application since this project is
/// platform-neutral; the interface ensures a consistent contract across clients.
/// </summary>
/// <remarks>
/// <para>
/// Implementations must handle missing keys gracefully and return null from
/// <see cref="LoadAsync"/> rather than throwing.
/// </para>
/// </remarks>
public interface ISecureTokenStore
{
    /// <summary>
    /// Load token bag from secure storage.
    /// </summary>
    /// <param name="storageKey">The key to load.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The stored <see cref="TokenBag"/>, or null if no tokens are stored.</returns>
    Task<TokenBag?> LoadAsync(string storageKey, CancellationToken ct = default);

    /// <summary>
    /// Save token bag to secure storage.
    /// </summary>
    /// <param name="storageKey">The key to save under.</param>
    /// <param name="tokens">The tokens to store.</param>
    /// <param name="ct">Cancellation token.</param>
    Task SaveAsync(string storageKey, TokenBag tokens, CancellationToken ct = default);

    /// <summary>
    /// Remove all stored tokens from secure storage.
    /// </summary>
    /// <param name="storageKey">The key to delete.</param>
    /// <param name="ct">Cancellation token.</param>
    Task DeleteAsync(string storageKey, CancellationToken ct = default);
}
