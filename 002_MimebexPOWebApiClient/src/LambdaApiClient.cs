/*
 * Fetches the lambda v2 version and gzip-compressed snapshot package via ApiClientBase; 401 or 404
 * yields null, other HTTP failures throw, and deserialization uses case-insensitive property
 * matching.
 */
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Mimebex.PO.Web.Api.Contracts.Common;
using V2 = Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

namespace Mimebex.PO.Web.Api.Client
{
    /// <summary>
    /// API client for lambda v2 endpoints.
    /// </summary>
    public sealed class LambdaApiClient : ApiClientBase, ILambdaApiClientV2
    {
        /// <summary>
        /// Same logger instance as the base class's Logger, kept with its concrete type for the
        /// debug lines below.
        /// </summary>
        private readonly ILogger<LambdaApiClient> _logger;

        /// <summary>Initializes with a caller-supplied HttpClient (typically DI-managed).</summary>
        public LambdaApiClient(HttpClient httpClient, ILogger<LambdaApiClient> logger)
            : base(httpClient, logger)
        {
            _logger = logger;
        }

        /// <summary>Initializes a standalone LambdaApiClient with its own HttpClient.</summary>
        public LambdaApiClient(string baseUrl, ILogger<LambdaApiClient> logger)
            : base(baseUrl, logger, "LambdaApiClient")
        {
            _logger = logger;
        }

        /// <inheritdoc />
        public async Task<PackageVersionResponse?> GetV2PackageVersionAsync(CancellationToken ct = default)
        {
            _logger.LogDebug("Getting V2 lambda package version");
            // Shares the PackageVersionResponse contract with the blueprint client; only the route
            // differs, so both version checks parse identically.
            return await GetOrNullAsync<PackageVersionResponse>("/api/v2/lambdas/version", ct);
        }

        /// <inheritdoc />
        public async Task<V2.LambdaSnapshotPackageResponse?> GetV2PackageAsync(CancellationToken ct = default)
        {
            _logger.LogDebug("Downloading V2 lambda snapshot package");
            // Returns null on 401 or 404; malformed gzip or JSON is not caught by the base helper
            // and propagates to the caller.
            return await GetGzipPackageAsync<V2.LambdaSnapshotPackageResponse>(
                "/api/v2/lambdas/package", ct);
        }
    }
}
