/*
 * Builds a content package once per instance, keeps it in memory, and serves the object, its
 * version metadata, or a gzip-compressed camel-case JSON copy that is also kept after the first
 * request. A derived class supplies the build step and the mapping to version metadata. One
 * semaphore serializes the first build and the first compression, with a quick unlocked check
 * before waiting and a re-check after. The companion static class reverses the process: it
 * inflates gzip bytes from an embedded assembly resource or a byte array and deserializes the JSON
 * with case-insensitive names. Two helpers let derived classes turn length-prefixed strings into a
 * lowercase hex SHA-256.
 */
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Mimebex.PO.Web.Api.Contracts.Common;

public abstract class GzipPackageCache<TPackage>
    where TPackage : class
{
    /// <summary>
    /// Camel-case names for the compressed copy; the reader below matches names case-insensitively,
    /// so packs written here read back.
    /// </summary>
    private static readonly JsonSerializerOptions GzipJsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private readonly SemaphoreSlim _gate = new(1, 1);

    private TPackage? _cached;
    private byte[]? _compressed;

    protected abstract Task<TPackage> BuildPackageAsync(CancellationToken ct);

    protected abstract PackageVersionResponse ToVersion(TPackage package);

    public async Task<PackageVersionResponse> GetVersionAsync(CancellationToken ct = default)
    {
        TPackage package = await GetPackageAsync(ct).ConfigureAwait(false);
        return ToVersion(package);
    }

    public async Task<TPackage> GetPackageAsync(CancellationToken ct = default)
    {
        if (_cached is not null)
        {
            return _cached;
        }

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Another caller may have finished building while this one waited for the gate.
            if (_cached is not null)
            {
                return _cached;
            }

            // If the build throws, nothing is stored and the next call builds again.
            TPackage built = await BuildPackageAsync(ct).ConfigureAwait(false);
            _cached = built;
            return _cached;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<byte[]> GetCompressedPackageAsync(CancellationToken ct = default)
    {
        if (_compressed is not null)
        {
            return _compressed;
        }

        // Taken before entering the gate because GetPackageAsync acquires the same non-reentrant
        // semaphore; calling it inside would wait forever.
        TPackage package = await GetPackageAsync(ct).ConfigureAwait(false);

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_compressed is not null)
            {
                return _compressed;
            }

            using MemoryStream output = new();
            using (GZipStream gzip = new(output, CompressionLevel.Optimal, leaveOpen: true))
            {
                gzip.Write(JsonSerializer.SerializeToUtf8Bytes(package, GzipJsonOptions));
            }

            _compressed = output.ToArray();
            return _compressed;
        }
        finally
        {
            _gate.Release();
        }
    }

    protected static void AppendLengthPrefixed(StringBuilder text, string? value)
    {
        // Writes the length before the text, so "ab" becomes "2:ab" and both null and empty become
        // "0:", keeping adjacent fields from running together.
        text.Append(value?.Length ?? 0).Append(':').Append(value);
    }

    protected static string HashToLowerHex(StringBuilder text)
    {
        byte[] payload = Encoding.UTF8.GetBytes(text.ToString());
        byte[] hash = SHA256.HashData(payload);
        return Convert.ToHexString(hash).ToLowerInvariant();
    }
}

public static class GzipPackageResource
{
    private static readonly JsonSerializerOptions ReadOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    public static TPackage Load<TPackage>(Assembly assembly, string resourceName)
        where TPackage : class
    {
        ArgumentNullException.ThrowIfNull(assembly);
        using Stream resource = assembly.GetManifestResourceStream(resourceName)
            ?? throw new InvalidOperationException(
                $"Embedded content pack '{resourceName}' is missing from {assembly.GetName().Name}. " +
                "Run pwsh ./build.ps1 generate-content-packs.");

        return Read<TPackage>(resource, resourceName);
    }

    public static TPackage Load<TPackage>(byte[] gzipBytes, string label = "pack")
        where TPackage : class
    {
        ArgumentNullException.ThrowIfNull(gzipBytes);
        using MemoryStream content = new(gzipBytes);
        return Read<TPackage>(content, label);
    }

    private static TPackage Read<TPackage>(Stream stream, string label)
        where TPackage : class
    {
        using GZipStream gzip = new(stream, CompressionMode.Decompress);
        using MemoryStream buffer = new();
        gzip.CopyTo(buffer);

        // A JSON literal null deserializes to null and becomes an error here instead of being
        // returned.
        TPackage? package = JsonSerializer.Deserialize<TPackage>(buffer.ToArray(), ReadOptions);
        return package is null
            ? throw new InvalidOperationException($"Content pack '{label}' deserialized to null.")
            : package;
    }
}
