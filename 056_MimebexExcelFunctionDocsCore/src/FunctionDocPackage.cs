/*
 * Builds the function-doc package on first request from the repository's docs and the catalog's
 * categories and tags, then keeps it for the life of the instance. Reads check the cached field
 * without locking, and only callers that find it empty wait on the semaphore. A second check
 * inside the lock makes those waiters reuse the package the first loader built. The version comes
 * from the same package, so its hash, count and timestamp always describe one snapshot.
 */
namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Caches a function-doc package with its content hash version information.
/// </summary>
public class FunctionDocPackageCache : IFunctionDocPackageCache
{
    private readonly IFunctionDocRepository _functionDocRepository;
    private readonly IFunctionDocCatalog _functionDocCatalog;
    /// <summary>
    /// Null until the first successful load and never cleared here, so later repository changes are
    /// not seen by this instance.
    /// </summary>
    private FunctionDocPackage? _cachedPackage;
    /// <summary>
    /// A single permit means at most one load runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public FunctionDocPackageCache(
        IFunctionDocRepository functionDocRepository,
        IFunctionDocCatalog functionDocCatalog)
    {
        _functionDocRepository = functionDocRepository;
        _functionDocCatalog = functionDocCatalog;
    }

    /// <summary>
    /// Gets the cached package version (hash + count + creation time).
    /// </summary>
    public async Task<FunctionDocPackageVersion> GetVersionAsync(CancellationToken ct = default)
    {
        var package = await GetPackageAsync(ct).ConfigureAwait(false);
        return new FunctionDocPackageVersion(package.Hash, package.FunctionDocs.Count, package.CreatedAt);
    }

    /// <summary>
    /// Gets the full cached package.
    /// </summary>
    public async Task<FunctionDocPackage> GetPackageAsync(CancellationToken ct = default)
    {
        // Fast path: once loaded, callers return without touching the semaphore.
        if (_cachedPackage != null)
        {
            return _cachedPackage;
        }

        await _semaphore.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // A caller that waited while another caller loaded returns that result instead of
            // loading again.
            if (_cachedPackage != null)
            {
                return _cachedPackage;
            }

            // If any of these calls throws or is cancelled, the field stays null and the finally
            // block releases the permit, so the next call retries the load.
            var functionDocs = await _functionDocRepository.GetAllAsync(ct).ConfigureAwait(false);
            var categories = await _functionDocCatalog.GetCategoriesAsync(ct).ConfigureAwait(false);
            var tags = await _functionDocCatalog.GetTagsAsync(ct).ConfigureAwait(false);

            var hash = ComputeCollectionHash(functionDocs);
            _cachedPackage = new FunctionDocPackage(
                hash,
                DateTime.UtcNow.ToString("o"),
                functionDocs.ToList(),
                categories.ToList(),
                tags.ToList());

            return _cachedPackage;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private static string ComputeCollectionHash(IReadOnlyList<FunctionDoc> docs)
    {
        var stringBuilder = new System.Text.StringBuilder();
        // Sorting by Id, ignoring case, makes the same docs returned in a different order give the
        // same hash.
        foreach (var doc in docs.OrderBy(d => d.Id, StringComparer.OrdinalIgnoreCase))
        {
            stringBuilder.Append(doc.Id);
            stringBuilder.Append('|');
            stringBuilder.Append(doc.Metadata.Name);
            stringBuilder.Append('|');
            stringBuilder.Append(doc.Metadata.Category);
            stringBuilder.Append('|');
            stringBuilder.Append(doc.Description);
            stringBuilder.Append('|');
            stringBuilder.Append(doc.Syntax);
            stringBuilder.Append('|');
            stringBuilder.Append(doc.Source);
            stringBuilder.Append('|');
            stringBuilder.Append(string.Join(",", doc.Metadata.Tags));
            stringBuilder.Append('|');
            stringBuilder.Append(doc.Theory);
            stringBuilder.Append('|');
            stringBuilder.Append(string.Join(",", doc.References));
            stringBuilder.Append('|');
            // Parameters keep their stored order, so reordering them changes the hash even if
            // their content is the same.
            foreach (var param in doc.Parameters)
            {
                stringBuilder.Append(param.Name);
                stringBuilder.Append(':');
                stringBuilder.Append(param.Description);
                stringBuilder.Append(':');
                stringBuilder.Append(param.Units);
                stringBuilder.Append(':');
                stringBuilder.Append(param.Type);
                stringBuilder.Append(':');
                stringBuilder.Append(param.IsOptional);
                stringBuilder.Append(':');
                stringBuilder.Append(param.DefaultValue);
                stringBuilder.Append(';');
            }

            stringBuilder.Append('\n');
        }

        // SHA-256 yields 32 bytes, which become 64 lowercase hex characters.
        var data = System.Text.Encoding.UTF8.GetBytes(stringBuilder.ToString());
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(data)).ToLowerInvariant();
    }
}

/// <summary>
/// Package of all function docs with content hash, creation time, categories and tags.
/// </summary>
public record FunctionDocPackage(
    string Hash,
    string CreatedAt,
    IReadOnlyList<FunctionDoc> FunctionDocs,
    IReadOnlyList<string> Categories,
    IReadOnlyList<string> Tags);
