/*
 * Adapts the licensing state to IAccessTokenProvider: each token request, with its cancellation
 * token, is passed straight to ILicenseState.GetAccessTokenAsync, and its result is returned
 * unchanged.
 */
using Mimebex.PO.Web.Api.Client;
using Mimebex.XllExpress.Licensing;

namespace Mimebex.PO.Addin.Common.Adapters;

public sealed class ClerkAccessTokenProvider : IAccessTokenProvider
{
    private readonly ILicenseState _licenseState;

    public ClerkAccessTokenProvider(ILicenseState licenseState)
    {
        _licenseState = licenseState;
    }

    public Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        => _licenseState.GetAccessTokenAsync(cancellationToken);
}
