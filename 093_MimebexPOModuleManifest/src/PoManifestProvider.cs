/*
 * Fetches the content manifest through the injected client and projects it into an ordinal,
 * string-keyed map from entry key to hash string. A null result means no manifest could be
 * obtained, which happens when the fetch throws (other than on cancellation) or returns nothing;
 * the log text calls this degrading to per-cache version checks. Failed keys are only logged, and
 * entries that are not objects or lack a string hash are skipped.
 */
namespace Mimebex.PO.Module.Manifest;

using System.Text.Json;
using Mimebex.PO.Web.Api.Client;
using Mimebex.XllExpress.DataSources;
using Microsoft.Extensions.Logging;

/// <summary>
/// Adapts PO's <see cref="IManifestApiClient"/> to XllExpress's
/// <see cref="IContentManifestProvider"/>. The manifest response is flat
/// (<c>{ "key": { "hash": "..." } }</c>); this adapter projects each
/// entry's <c>hash</c> field onto a string-keyed dictionary, dropping
/// non-Object entries and entries without a string <c>hash</c>.
/// </summary>
public sealed class PoManifestProvider : IContentManifestProvider
{
    private readonly IManifestApiClient _client;
    private readonly ILogger<PoManifestProvider> _logger;

    public PoManifestProvider(IManifestApiClient client, ILogger<PoManifestProvider> logger)
    {
        _client = client;
        _logger = logger;
    }

    public async Task<IReadOnlyDictionary<string, string>?> GetManifestHashesAsync(
        CancellationToken cancellationToken = default)
    {
        Mimebex.PO.Web.Api.Contracts.Manifest.ManifestResponse? response;

        try
        {
            response = await _client.GetManifestAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so callers see it instead of a silent null; without this
            // clause the general catch below would swallow it.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "Manifest fetch failed; degrading to per-cache version checks");
            return null;
        }

        if (response is null)
        {
            _logger.LogDebug("Manifest endpoint returned null; degrading to per-cache version checks");
            return null;
        }

        // Failed keys do not make the result null; the remaining entries are still projected.
        if (response.FailedKeys.Count > 0)
        {
            _logger.LogInformation(
                "Manifest has {Count} failed key(s): {Keys}; those caches fall back to the legacy path",
                response.FailedKeys.Count,
                string.Join(", ", response.FailedKeys));
        }

        // The ordinal comparer makes lookups case-sensitive, so "Rates" and "rates" are distinct
        // keys; capacity is an upper bound since entries may be skipped.
        var projected = new Dictionary<string, string>(response.Entries.Count, StringComparer.Ordinal);

        foreach (var (key, entry) in response.Entries)
        {
            // Example: {"a":{"hash":"x1"},"b":"x2","c":{"hash":5}} yields only a → x1.
            if (entry.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            if (!entry.TryGetProperty("hash", out var hashElement))
            {
                continue;
            }

            if (hashElement.ValueKind != JsonValueKind.String)
            {
                continue;
            }

            var hash = hashElement.GetString();
            if (hash is not null)
            {
                projected[key] = hash;
            }
        }

        // When no entry qualifies, this is an empty map, not null.
        return projected;
    }
}
