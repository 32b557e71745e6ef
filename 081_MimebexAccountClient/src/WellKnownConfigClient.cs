/*
 * Builds the product-config URL from a server base and product id, issues one GET, and turns a
 * non-success status into an exception that carries an excerpt of the body. A success body is
 * deserialized with lenient number handling and then checked field by field, so callers receive
 * either a fully populated config or an exception. Bad arguments raise ArgumentException, while
 * status, JSON and validation failures raise InvalidOperationException. The class keeps no state
 * between calls beyond the injected HttpClient and logger.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Mimebex.Account.Client;

/// <summary>
/// Fetches <c>.well-known/product-config</c> from a Mimebex server and validates that
/// every field the client needs to bootstrap sign-in is present. The client has no
/// per-product config of its own — this is the only way it learns where to send the
/// user and which Clerk application to register with.
/// </summary>
internal sealed class WellKnownConfigClient
{
    // Numeric fields are also accepted in stringified form.
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };
    private const string WellKnownPath = "/.well-known/product-config";
    private readonly HttpClient _http;
    private readonly ILogger<WellKnownConfigClient> _logger;

    public WellKnownConfigClient(HttpClient http, ILogger<WellKnownConfigClient> logger)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<WellKnownConfig> FetchAsync(string serverUrl, string productId, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(serverUrl))
        {
            throw new ArgumentException("serverUrl must be non-empty.", nameof(serverUrl));
        }
        if (string.IsNullOrWhiteSpace(productId))
        {
            throw new ArgumentException("productId must be non-empty.", nameof(productId));
        }

        // TrimEnd removes every trailing slash so the path is not doubled, and the product id is
        // escaped for the query string; for example, "base/" with product "a b" gives
        // "base/.well-known/product-config?product=a%20b".
        string url = serverUrl.TrimEnd('/') + WellKnownPath + "?product=" + Uri.EscapeDataString(productId);
        _logger.LogDebug("Fetching well-known config from {Url}", url);

        using HttpResponseMessage response = await _http.GetAsync(url, ct).ConfigureAwait(false);
        // Any status outside 2xx fails here with the numeric status, the reason phrase and at most
        // 256 characters of the body.
        if (!response.IsSuccessStatusCode)
        {
            string body = await SafeReadExcerptAsync(response, ct).ConfigureAwait(false);
            throw new InvalidOperationException(
                $"Well-known config fetch failed: HTTP {(int)response.StatusCode} {response.ReasonPhrase}. Body: {body}");
        }

        WellKnownConfig? config;
        try
        {
            // Malformed JSON is rethrown as InvalidOperationException with the parser error kept
            // as the inner exception; a body of literal null deserializes to null and is rejected
            // just below.
            config = await response.Content.ReadFromJsonAsync<WellKnownConfig>(JsonOptions, ct).ConfigureAwait(false);
        }
        catch (JsonException ex)
        {
            throw new InvalidOperationException("Well-known config response was not valid JSON.", ex);
        }

        if (config is null)
        {
            throw new InvalidOperationException("Well-known config response deserialized to null.");
        }

        ValidateRequiredFields(config);
        return config;
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure throws, so only one missing field is
    /// reported per call. Authority, client id and storage key use IsNullOrEmpty, so whitespace
    /// passes, while each signing key's kid and public_key must contain non-whitespace text.
    /// </summary>
    private static void ValidateRequiredFields(WellKnownConfig config)
    {
        if (string.IsNullOrEmpty(config.ClerkAuthority))
        {
            throw new InvalidOperationException(
                "Well-known config is missing clerk_authority.");
        }
        if (string.IsNullOrEmpty(config.ClerkPublicClientId))
        {
            throw new InvalidOperationException(
                "Well-known config is missing clerk_public_client_id.");
        }
        if (config.LicenseSigningKeys.Length == 0)
        {
            throw new InvalidOperationException(
                "Well-known config is missing license_signing_keys.");
        }
        if (Array.Exists(config.LicenseSigningKeys,
                e => string.IsNullOrWhiteSpace(e.Kid) || string.IsNullOrWhiteSpace(e.PublicKey)))
        {
            throw new InvalidOperationException(
                "Well-known config has a license_signing_keys entry missing " +
                "kid or public_key. A server published before " +
                "the asymmetric-signing change emits `key` instead of " +
                "`public_key`.");
        }
        // Exactly two entries are required; only the count is checked here.
        if (config.CallbackPortRange.Length != 2)
        {
            throw new InvalidOperationException(
                "Well-known config callback_port_range must contain exactly 2 entries.");
        }
        if (string.IsNullOrEmpty(config.TokenStorageKey))
        {
            throw new InvalidOperationException(
                "Well-known config is missing token_storage_key.");
        }
    }

    /// <summary>
    /// Reads the body for the error message only: a 300-character body becomes its first 256
    /// characters plus "...". A failed read returns "&lt;unreadable&gt;", so the HTTP status error
    /// is still thrown rather than replaced by the read error.
    /// </summary>
    private static async Task<string> SafeReadExcerptAsync(HttpResponseMessage response, CancellationToken ct)
    {
        try
        {
            string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            return body.Length > 256 ? body[..256] + "..." : body;
        }
        catch
        {
            return "<unreadable>";
        }
    }
}
