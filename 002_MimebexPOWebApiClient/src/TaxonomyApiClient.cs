using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Taxonomy.Contracts.V2;

namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// API client for retrieving taxonomy packages from the VelneBex API.
/// </summary>
public sealed class TaxonomyApiClient : ApiClientBase, ITaxonomyApiClientV2
{
    private readonly ILogger<TaxonomyApiClient> _logger;

    /// <summary>
    /// Constructor used by the container; the HttpClient arrives with bearer handler, base address
    /// and timeout already set.
    /// </summary>
    public TaxonomyApiClient(HttpClient httpClient, ILogger<TaxonomyApiClient> logger)
        : base(httpClient, logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// ServiceCollectionExtensions never calls this overload; its registrations always pass an
    /// HttpClient.
    /// </summary>
    public TaxonomyApiClient(string baseUrl, ILogger<TaxonomyApiClient> logger)
        : base(baseUrl, logger, "TaxonomyApiClient")
    {
        _logger = logger;
    }

    /// <summary>
    /// Gets the current taxonomy package version (hash + count).
    /// </summary>
    public async Task<PackageVersionResponse?> GetV2PackageVersionAsync(CancellationToken ct = default)
    {
        _logger.LogDebug("Getting taxonomy package version");
        // The nullable result is passed through as the base helper returns it; callers must handle
        // null before reading hash and count.
        return await GetOrNullAsync<PackageVersionResponse>("/api/v2/taxonomy/version", ct);
    }

    /// <summary>
    /// Gets the full taxonomy package as normalized tables (gzip-compressed).
    /// </summary>
    public async Task<TaxonomyPackageResponse?> GetV2PackageAsync(CancellationToken ct = default)
    {
        _logger.LogDebug("Downloading taxonomy package");
        return await GetGzipPackageAsync<TaxonomyPackageResponse>("/api/v2/taxonomy/package", ct);
    }
}
