using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Content.Contracts;

namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// API client for retrieving theory doc packages from the VelneBex API.
/// </summary>
public sealed class TheoryDocApiClient : ApiClientBase, ITheoryDocApiClient
{
    private readonly ILogger<TheoryDocApiClient> _logger;

    /// <summary>
    /// Constructor used by the container; the HttpClient arrives with bearer handler, base address
    /// and timeout already set.
    /// </summary>
    public TheoryDocApiClient(HttpClient httpClient, ILogger<TheoryDocApiClient> logger)
        : base(httpClient, logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// ServiceCollectionExtensions never calls this overload; its registrations always pass an
    /// HttpClient.
    /// </summary>
    public TheoryDocApiClient(string baseUrl, ILogger<TheoryDocApiClient> logger)
        : base(baseUrl, logger, "TheoryDocApiClient")
    {
        _logger = logger;
    }

    /// <summary>
    /// Gets the current theory doc package version (hash + count).
    /// </summary>
    public async Task<PackageVersionResponse?> GetPackageVersionAsync(CancellationToken ct = default)
    {
        _logger.LogDebug("Getting theory doc package version");
        // Routes sit under /api/docs with no version segment, unlike the /api/v2 snippet and
        // taxonomy routes.
        return await GetOrNullAsync<PackageVersionResponse>("/api/docs/version", ct);
    }

    /// <summary>
    /// Gets the full theory doc package as normalized tables (gzip-compressed).
    /// </summary>
    public async Task<TheoryDocPackageResponse?> GetPackageAsync(CancellationToken ct = default)
    {
        _logger.LogDebug("Downloading theory doc package");
        return await GetGzipPackageAsync<TheoryDocPackageResponse>("/api/docs/package", ct);
    }
}
