using System;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Mimebex.PO.Web.Api.Client
{
    /// <summary>
    /// Base HttpClient wrapper for calling Mimebex.PO.Web.Api HTTP endpoints.
    ///
    /// Supports both standalone (own HttpClient) and DI (caller-supplied HttpClient) scenarios.
    /// </summary>
    public abstract class ApiClientBase : IDisposable
    {
        /// <summary>The HTTP client. Either owned (standalone) or caller-supplied (DI).</summary>
        protected HttpClient HttpClient { get; }

        /// <summary>
        /// Logger instance for diagnostics.
        /// </summary>
        protected ILogger Logger { get; }

        /// <summary>
        /// True only when the standalone constructor created the client. Dispose checks it so that
        /// a caller-supplied HttpClient is never disposed here.
        /// </summary>
        private readonly bool _ownsHttpClient;
        /// <summary>
        /// Case-insensitive so camelCase JSON from the service binds to PascalCase properties. A
        /// single static instance is shared by every derived client.
        /// </summary>
        protected static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// Initializes a base API client with a caller-supplied (typically DI-managed) HttpClient.
        /// The caller owns the HttpClient lifetime.
        /// </summary>
        protected ApiClientBase(HttpClient httpClient, ILogger logger)
        {
            HttpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _ownsHttpClient = false;
        }

        /// <summary>
        /// Initializes a standalone API client with its own HttpClient instance.
        /// </summary>
        protected ApiClientBase(string baseUrl, ILogger logger, string clientName)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // The 15-second timeout applies only to standalone clients. A DI-supplied client keeps
            // whatever timeout its caller configured.
            HttpClient = new HttpClient
            {
                BaseAddress = new Uri(baseUrl),
                Timeout = TimeSpan.FromSeconds(15)
            };
            _ownsHttpClient = true;
            Logger.LogInformation("{Name} created for {BaseUrl}", clientName, baseUrl);
        }

        /// <summary>
        /// Disposes the HttpClient if owned.
        /// </summary>
        public void Dispose()
        {
            if (_ownsHttpClient)
            {
                HttpClient.Dispose();
            }
        }

        /// <summary>
        /// GET and deserialize; returns null on 401/404 so caller can degrade to stale cache.
        /// </summary>
        /// <typeparam name="T">The type to deserialize the response into.</typeparam>
        /// <param name="url">The relative URL to request.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>The deserialized response or null if degrading due to 401/404.</returns>
        protected async Task<T?> GetOrNullAsync<T>(string url, CancellationToken ct = default)
        {
            try
            {
                // A non-success status throws HttpRequestException with StatusCode set. Only 401
                // and 404 are caught; other statuses, timeouts and malformed JSON propagate to the
                // caller. A JSON null body also yields null.
                return await HttpClient.GetFromJsonAsync<T>(url, JsonOptions, ct);
            }
            catch (HttpRequestException ex) when (IsUnavailable(ex))
            {
                // 401/404 → Return default so caller can use stale cache
                LogUnavailable(ex, url);
                return default;
            }
        }

        /// <summary>
        /// GET a gzip-compressed package and decompress + deserialize.
        /// </summary>
        /// <typeparam name="T">The type to deserialize into.</typeparam>
        /// <param name="url">The relative URL to request.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>The deserialized package or null if degrading due to 401/404.</returns>
        protected async Task<T?> GetGzipPackageAsync<T>(string url, CancellationToken ct = default)
        {
            try
            {
                var response = await HttpClient.GetAsync(url, ct);
                // Throws for any non-2xx status, so the same 401/404 filter applies here as in
                // GetOrNullAsync.
                response.EnsureSuccessStatusCode();

                await using var stream = await response.Content.ReadAsStreamAsync(ct);
                // The body is always treated as gzip. A body that is not gzip fails during
                // decompression, and that error is not caught.
                await using var gzipStream = new GZipStream(stream, CompressionMode.Decompress);

                // Deserializes straight from the decompressing stream, so the unpacked package is
                // never held as one string.
                return await JsonSerializer.DeserializeAsync<T>(gzipStream, JsonOptions, ct);
            }
            catch (HttpRequestException ex) when (IsUnavailable(ex))
            {
                LogUnavailable(ex, url);
                return default;
            }
        }

        /// <summary>
        /// A failure with no HTTP response, such as a DNS or connection error, has a null
        /// StatusCode and does not match, so it propagates.
        /// </summary>
        private static bool IsUnavailable(HttpRequestException ex)
            => ex.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.NotFound;

        private void LogUnavailable(HttpRequestException ex, string url)
        {
            // Unauthorized is logged at Information and NotFound only at Debug; the result
            // returned is the same for both.
            if (ex.StatusCode == HttpStatusCode.Unauthorized)
            {
                Logger.LogInformation("GET {Url} returned {StatusCode}; treating as unavailable and degrading to cache", url, ex.StatusCode);
            }
            else
            {
                Logger.LogDebug("GET {Url} returned {StatusCode}; treating as unavailable and degrading to cache", url, ex.StatusCode);
            }
        }
    }
}
