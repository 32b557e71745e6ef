using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Snippets.Contracts.V2;

namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// API client for retrieving snippet packages from the VelneBex API.
/// </summary>
public sealed class SnippetsApiClient : ApiClientBase, ISnippetsApiClientV2
{
    private readonly ILogger<SnippetsApiClient> _logger;

    /// <summary>
    /// Constructor used by the container; the HttpClient arrives with bearer handler, base address
    /// and timeout already set.
    /// </summary>
    public SnippetsApiClient(HttpClient httpClient, ILogger<SnippetsApiClient> logger)
        : base(httpClient, logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// ServiceCollectionExtensions never calls this overload; its registrations always pass an
    /// HttpClient.
    /// </summary>
    public SnippetsApiClient(string baseUrl, ILogger<SnippetsApiClient> logger)
        : base(baseUrl, logger, "SnippetsApiClient")
    {
        _logger = logger;
    }

    /// <summary>
    /// Gets the current snippet package version (hash + count).
    /// </summary>
    public async Task<PackageVersionResponse?> GetV2PackageVersionAsync(CancellationToken ct = default)
    {
        _logger.LogDebug("Getting snippet package version");
        // The nullable result is passed through as the base helper returns it; callers must handle
        // null before reading hash and count.
        return await GetOrNullAsync<PackageVersionResponse>("/api/v2/snippets/version", ct);
    }

    /// <summary>
    /// Gets the full snippet package as normalized tables (gzip-compressed).
    /// </summary>
    public async Task<SnippetPackageResponse?> GetV2PackageAsync(CancellationToken ct = default)
    {
        _logger.LogDebug("Downloading snippet package");
        return await GetGzipPackageAsync<SnippetPackageResponse>("/api/v2/snippets/package", ct);
    }
}
