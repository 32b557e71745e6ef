/*
 * Fetches the manifest JSON from /api/manifest and turns non-success status codes and
 * HttpRequestException failures into null with a warning, so manifest lookups degrade instead of
 * throwing. It does not derive from ApiClientBase but repeats its two construction modes
 * (caller-owned or self-owned HttpClient) and its case-insensitive JSON options.
 */
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Mimebex.PO.Web.Api.Contracts.Manifest;

namespace Mimebex.PO.Web.Api.Client
{
    /// <summary>
    /// HTTP client implementation for the manifest endpoint.
    /// </summary>
    public sealed class ManifestApiClient : IManifestApiClient, System.IDisposable
    {
        /// <summary>
        /// Lets JSON property names bind to ManifestResponse properties regardless of casing.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        private readonly System.Net.Http.HttpClient _httpClient;
        private readonly ILogger<ManifestApiClient> _logger;
        /// <summary>
        /// True only when the standalone constructor created the client; Dispose checks it so a
        /// caller-supplied client is left to its owner.
        /// </summary>
        private readonly bool _ownsHttpClient;

        /// <summary>Initializes with a caller-supplied HttpClient (typically DI-managed).</summary>
        public ManifestApiClient(System.Net.Http.HttpClient httpClient, ILogger<ManifestApiClient> logger)
        {
            _httpClient = httpClient ?? throw new System.ArgumentNullException(nameof(httpClient));
            _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            _ownsHttpClient = false;
        }

        /// <summary>Initializes a standalone ManifestApiClient with its own HttpClient.</summary>
        public ManifestApiClient(string baseUrl, ILogger<ManifestApiClient> logger)
        {
            _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            // With the 15-second timeout, an elapsed request surfaces as TaskCanceledException,
            // which GetManifestAsync does not catch.
            _httpClient = new System.Net.Http.HttpClient
            {
                BaseAddress = new System.Uri(baseUrl),
                Timeout = System.TimeSpan.FromSeconds(15)
            };
            _ownsHttpClient = true;
        }

        /// <inheritdoc />
        public async Task<ManifestResponse?> GetManifestAsync(CancellationToken ct = default)
        {
            _logger.LogDebug("Fetching manifest from /api/manifest");

            try
            {
                var response = await _httpClient.GetAsync("/api/manifest", ct);

                // Any non-2xx status yields null here, not only 401 and 404 as in ApiClientBase.
                if (!response.IsSuccessStatusCode)
                {
                    _logger.LogWarning(
                        "Manifest request returned {StatusCode}; returning null",
                        response.StatusCode);
                    return null;
                }

                // A literal JSON null body also returns null; malformed JSON throws JsonException,
                // which the catch below does not handle.
                var manifest = await response.Content.ReadFromJsonAsync<ManifestResponse>(JsonOptions, ct);
                _logger.LogInformation("Manifest retrieved successfully");
                return manifest;
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                // Only transport failures such as DNS or connection errors reach this catch,
                // because status codes are checked above without EnsureSuccessStatusCode.
                _logger.LogWarning(ex, "Manifest HTTP request failed; returning null (offline/unavailable)");
                return null;
            }
        }

        /// <summary>
        /// Disposes the HttpClient if owned.
        /// </summary>
        public void Dispose()
        {
            if (_ownsHttpClient)
            {
                _httpClient.Dispose();
            }
        }
    }
}
