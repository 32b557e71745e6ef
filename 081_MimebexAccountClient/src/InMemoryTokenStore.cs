using System.Collections.Concurrent;

namespace Mimebex.Account.Client;

/// <summary>
/// Process-lifetime <see cref="ISecureTokenStore"/>: nothing is persisted, so every new process
/// starts signed out. For tests and short-lived processes.
/// </summary>
public sealed class InMemoryTokenStore : ISecureTokenStore
{
    private readonly ConcurrentDictionary<string, TokenBag> _bags = new(StringComparer.Ordinal);

    public Task<TokenBag?> LoadAsync(string storageKey, CancellationToken ct = default) =>
        Task.FromResult(_bags.TryGetValue(storageKey, out var bag) ? bag : null);

    public Task SaveAsync(string storageKey, TokenBag tokens, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(tokens);
        _bags[storageKey] = tokens;
        return Task.CompletedTask;
    }

    public Task DeleteAsync(string storageKey, CancellationToken ct = default)
    {
        _bags.TryRemove(storageKey, out _);
        return Task.CompletedTask;
    }
}
