using Mimebex.PO.Web.Api.Contracts.Manifest;

namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// API client abstraction for the unified content manifest.
/// </summary>
public interface IManifestApiClient
{
    /// <summary>
    /// The only manifest call; this interface has no separate version endpoint.
    /// </summary>
    Task<ManifestResponse?> GetManifestAsync(CancellationToken ct = default);
}
