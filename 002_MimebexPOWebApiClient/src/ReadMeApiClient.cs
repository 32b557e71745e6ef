using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.ReadMe.Contracts;
using System.Text.Json;

namespace Mimebex.PO.Web.Api.Client
{
    /// <summary>
    /// <see cref="IReadMeApiClient"/> backed by the shared HTTP client registered in
    /// <c>AddApiClient</c> (Bearer auth applied by handler).
    /// </summary>
    public sealed class ReadMeApiClient : ApiClientBase, IReadMeApiClient
    {
        /// <summary>
        /// This is the same logger instance as the base Logger, kept with its typed category.
        /// </summary>
        private readonly ILogger<ReadMeApiClient> _logger;

        /// <summary>Initializes with a caller-supplied HttpClient (typically DI-managed).</summary>
        public ReadMeApiClient(HttpClient httpClient, ILogger<ReadMeApiClient> logger)
            : base(httpClient, logger)
        {
            _logger = logger;
        }

        /// <summary>Initializes a standalone ReadMeApiClient with its own HttpClient.</summary>
        public ReadMeApiClient(string baseUrl, ILogger<ReadMeApiClient> logger)
            : base(baseUrl, logger, "ReadMeApiClient")
        {
            _logger = logger;
        }

        /// <inheritdoc />
        public async Task<PackageVersionResponse?> GetVersionAsync(CancellationToken ct = default)
        {
            _logger.LogDebug("Getting readme template version");
            // Plain JSON endpoint. Returns null on 401/404, so the caller can keep its cached
            // version.
            return await GetOrNullAsync<PackageVersionResponse>("/api/readme/version", ct);
        }

        /// <inheritdoc />
        public async Task<ReadMeTemplateResponse?> GetTemplateAsync(CancellationToken ct = default)
        {
            _logger.LogDebug("Downloading readme template");
            // The template is fetched as plain JSON through GetOrNullAsync, not as a gzip package
            // like the other clients' downloads. Returns null on 401/404.
            return await GetOrNullAsync<ReadMeTemplateResponse>("/api/readme/template", ct);
        }
    }
}
