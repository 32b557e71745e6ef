namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// Provides access tokens for API authentication.
/// </summary>
public interface IAccessTokenProvider
{
    /// <summary>
    /// Gets an access token for API requests.
    /// </summary>
    Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default);
}
