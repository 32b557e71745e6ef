/*
 * Fetches the function documentation version and package through ApiClientBase, using V1 response
 * types and routes without a version segment; 401 or 404 yields null and other failures throw.
 */
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using V1 = Mimebex.PO.Web.Module.Functions.Contracts.V1;

namespace Mimebex.PO.Web.Api.Client
{
    /// <summary>
    /// API client for function documentation v1 endpoints.
    /// </summary>
    public sealed class FunctionDocApiClient : ApiClientBase, IFunctionDocApiClientV1
    {
        /// <summary>
        /// Holds the same logger instance given to the base class, typed for this client, and is
        /// used only for debug messages before each call.
        /// </summary>
        private readonly ILogger<FunctionDocApiClient> _logger;

        /// <summary>Initializes with a caller-supplied HttpClient (typically DI-managed).</summary>
        public FunctionDocApiClient(HttpClient httpClient, ILogger<FunctionDocApiClient> logger)
            : base(httpClient, logger)
        {
            _logger = logger;
        }

        /// <summary>Initializes a standalone FunctionDocApiClient with its own HttpClient.</summary>
        public FunctionDocApiClient(string baseUrl, ILogger<FunctionDocApiClient> logger)
            : base(baseUrl, logger, "FunctionDocApiClient")
        {
            _logger = logger;
        }

        /// <inheritdoc />
        public async Task<V1.FunctionDocPackageVersionResponse?> GetPackageVersionAsync(CancellationToken ct = default)
        {
            _logger.LogDebug("Getting function doc package version");
            // GetFromJsonAsync raises HttpRequestException for non-success codes; the base helper
            // turns only 401 and 404 into null, so 500 or a network error still throws.
            return await GetOrNullAsync<V1.FunctionDocPackageVersionResponse>("/api/functions/version", ct);
        }

        /// <inheritdoc />
        public async Task<V1.FunctionDocPackageResponse?> GetPackageAsync(CancellationToken ct = default)
        {
            _logger.LogDebug("Downloading function doc package");
            // The response body is decompressed with GZipStream before deserialization, so it must
            // be raw gzip data; a plain JSON body fails during decompression instead of returning
            // null.
            return await GetGzipPackageAsync<V1.FunctionDocPackageResponse>(
                "/api/functions/package", ct);
        }
    }
}
