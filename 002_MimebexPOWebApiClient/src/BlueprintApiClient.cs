/*
 * Fetches the blueprint v2 version and gzip-compressed snapshot package by delegating to
 * ApiClientBase, which returns null when the server answers 401 or 404 and lets any other HTTP
 * failure throw HttpRequestException.
 */
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Mimebex.PO.Web.Api.Contracts.Common;
using V2 = Mimebex.PO.Web.Module.Blueprints.Contracts.V2;

namespace Mimebex.PO.Web.Api.Client
{
    /// <summary>
    /// API client for blueprint v2 endpoints.
    /// </summary>
    public sealed class BlueprintApiClient : ApiClientBase, IBlueprintApiClientV2
    {
        /// <summary>
        /// Typed reference to the same logger instance passed to the base constructor, used here
        /// only for per-call debug messages.
        /// </summary>
        private readonly ILogger<BlueprintApiClient> _logger;

        /// <summary>Initializes with a caller-supplied HttpClient (typically DI-managed).</summary>
        public BlueprintApiClient(HttpClient httpClient, ILogger<BlueprintApiClient> logger)
            : base(httpClient, logger)
        {
            _logger = logger;
        }

        /// <summary>Initializes a standalone BlueprintApiClient with its own HttpClient.</summary>
        public BlueprintApiClient(string baseUrl, ILogger<BlueprintApiClient> logger)
            : base(baseUrl, logger, "BlueprintApiClient")
        {
            _logger = logger;
        }

        /// <inheritdoc />
        public async Task<PackageVersionResponse?> GetV2PackageVersionAsync(CancellationToken ct = default)
        {
            _logger.LogDebug("Getting V2 blueprint package version");
            // The leading slash resolves from the root of BaseAddress, so any path segment in the
            // configured base URL is dropped.
            return await GetOrNullAsync<PackageVersionResponse>("/api/v2/blueprints/version", ct);
        }

        /// <inheritdoc />
        public async Task<V2.BlueprintSnapshotPackageResponse?> GetV2PackageAsync(CancellationToken ct = default)
        {
            _logger.LogDebug("Downloading V2 blueprint snapshot package");
            // A successful response is gunzipped and then deserialized; an error status other than
            // 401 or 404 throws from EnsureSuccessStatusCode inside the base helper.
            return await GetGzipPackageAsync<V2.BlueprintSnapshotPackageResponse>(
                "/api/v2/blueprints/package", ct);
        }
    }
}
