using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Identity.Client.Extensions.Msal;

namespace Mimebex.SecureStorage;

/// <summary>
/// Byte-blob store that persists through MSAL.NET's cross-platform secret store
/// (MSAL.Extensions.Msal): Keychain on macOS, DPAPI-wrapped file on Windows,
/// libsecret (with plaintext fallback) on Linux. One MSAL Storage instance per
/// key, isolated by distinct file name within a shared cache directory.
/// </summary>
public sealed class MsalSecureStore : ISecureStore
{
    private readonly SecureStorageOptions _options;
    private readonly ILogger<MsalSecureStore> _logger;
    private readonly TraceSource _trace = new("Mimebex.SecureStorage", SourceLevels.Warning);
    private readonly ConcurrentDictionary<string, Storage> _storages = new(StringComparer.Ordinal);

    public MsalSecureStore(IOptions<SecureStorageOptions> options, ILogger<MsalSecureStore> logger)
    {
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task<byte[]?> ReadAsync(string key, CancellationToken ct = default)
    {
        ValidateKey(key);
        // Cancellation is checked only before the storage call; the read, write and clear
        // themselves run synchronously.
        ct.ThrowIfCancellationRequested();
        var storage = ResolveStorage(key);
        var bytes = storage.ReadData();
        // An empty blob reads back as null, so writing a zero-length array looks the same to
        // callers as the key never having been written.
        return Task.FromResult(bytes is { Length: > 0 } ? bytes : null);
    }

    public Task WriteAsync(string key, byte[] data, CancellationToken ct = default)
    {
        ValidateKey(key);
        ArgumentNullException.ThrowIfNull(data);
        ct.ThrowIfCancellationRequested();
        var storage = ResolveStorage(key);
        storage.WriteData(data);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(string key, CancellationToken ct = default)
    {
        ValidateKey(key);
        ct.ThrowIfCancellationRequested();
        var storage = ResolveStorage(key);
        storage.Clear(ignoreExceptions: false);
        // Dropping the cached Storage makes the next access for this key rebuild it and re-run
        // VerifyPersistence.
        _storages.TryRemove(key, out _);
        return Task.CompletedTask;
    }

    private static void ValidateKey(string key)
    {
        if (string.IsNullOrWhiteSpace(key)) throw new ArgumentException("key is required", nameof(key));
    }

    /// <summary>
    /// GetOrAdd may run BuildStorage more than once for a key under concurrent first access, but
    /// only one result is kept. A build that throws caches nothing, so the next call for that key
    /// tries again.
    /// </summary>
    private Storage ResolveStorage(string key) =>
        _storages.GetOrAdd(key, BuildStorage);

    private Storage BuildStorage(string key)
    {
        // A whitespace-only CacheDirectory counts as unset.
        string dir = string.IsNullOrWhiteSpace(_options.CacheDirectory)
            ? DefaultCacheDirectory()
            : _options.CacheDirectory!;
        Directory.CreateDirectory(dir);
        string fileName = CacheFileName(key);
        var props = new StorageCreationPropertiesBuilder(fileName, dir)
            .WithMacKeyChain($"{_options.ServiceName}.SecureStorage", key)
            .WithLinuxKeyring(
                $"{_options.ServiceName}.SecureStorage", "default", key,
                new KeyValuePair<string, string>("Version", "1"),
                new KeyValuePair<string, string>("Product", _options.ServiceName))
            .Build();
        var storage = Storage.Create(props, _trace);
        try
        {
            storage.VerifyPersistence();
            return storage;
        }
        catch (Exception ex) when (_options.AllowUnprotectedFileFallback)
        {
            _logger.LogWarning(ex,
                "Platform secret store unavailable for key '{Key}'; falling back to an unprotected file in {Dir}.", key, dir);
            // The fallback uses the same file name and directory as the protected attempt, and it
            // is not verified.
            return Storage.Create(
                new StorageCreationPropertiesBuilder(fileName, dir).WithUnprotectedFile().Build(), _trace);
        }
    }

    /// <summary>A filesystem-safe per-key file name: sanitized prefix for readability plus a hash so distinct keys are unlikely to collide.</summary>
    internal static string CacheFileName(string key)
    {
        var safe = new StringBuilder(Math.Min(key.Length, 64));
        foreach (char c in key)
        {
            // The readable prefix is capped at 64 characters. The hash suffix is what tells apart
            // keys that share a prefix, such as "a/b" and "a:b", which both sanitize to "a_b".
            if (safe.Length >= 64) break;
            safe.Append(char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or '_' ? c : '_');
        }
        // Eight hex characters keep 32 bits of the SHA-256, giving names like "a_b_" plus eight
        // lowercase hex digits plus ".bin".
        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..8].ToLowerInvariant();
        return $"{safe}_{hash}.bin";
    }

    private static string DefaultCacheDirectory() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Mimebex", "SecureStorage");
}

/// <summary>Configuration for the Mimebex secure (refresh-token) storage.</summary>
public sealed class SecureStorageOptions
{
    /// <summary>Directory for the cache file. Null = LocalApplicationData/Mimebex/SecureStorage.</summary>
    public string? CacheDirectory { get; set; }

    /// <summary>
    /// Service name embedded in Keychain/libsecret attributes. Set this to your product
    /// so entries are identifiable in the platform's credential UI.
    /// </summary>
    public string ServiceName { get; set; } = "Mimebex";

    /// <summary>
    /// When the platform secret store cannot be initialized, fall back to a plaintext
    /// (but OS-private, user-profile-protected) file instead of throwing. Default: true —
    /// a headless/unsupported-session machine degrades gracefully instead of breaking.
    /// </summary>
    public bool AllowUnprotectedFileFallback { get; set; } = true;
}

/// <summary>DI registration for the Mimebex secure store.</summary>
public static class SecureStorageServiceCollectionExtensions
{
    public static IServiceCollection AddTeam76SecureStorage(
        this IServiceCollection services,
        Action<SecureStorageOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        // The options are registered even when configure is null, so defaults apply. Each call to
        // this method adds another configure step.
        services.AddOptions<SecureStorageOptions>().Configure(opts => configure?.Invoke(opts));
        // An ISecureStore registered earlier is kept. As a singleton, the per-key Storage cache is
        // shared across the application.
        services.TryAddSingleton<ISecureStore, MsalSecureStore>();
        return services;
    }
}

/// <summary>
/// Content-agnostic named-blob store. Implementations persist arbitrary bytes under a
/// stable, caller-supplied key in OS-managed protected storage where available, falling
/// back to a protected file elsewhere.
/// </summary>
public interface ISecureStore
{
    /// <summary>Reads the blob for <paramref name="key"/>; null when not present.</summary>
    Task<byte[]?> ReadAsync(string key, CancellationToken ct = default);

    /// <summary>Writes <paramref name="data"/> as the blob for <paramref name="key"/>, replacing any prior value.</summary>
    Task WriteAsync(string key, byte[] data, CancellationToken ct = default);

    /// <summary>Removes the blob for <paramref name="key"/>. Idempotent — deleting an absent key is a no-op.</summary>
    Task DeleteAsync(string key, CancellationToken ct = default);
}
