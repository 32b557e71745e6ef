using System.Threading;
using System.Threading.Tasks;

namespace Mimebex.Account.Client;

/// <summary>
/// Fetches the signed license for the authenticated user this product is registered for.
/// </summary>
public interface ILicenseClient
{
    /// <summary>
    /// Returns the current license. <paramref name="forceRefresh"/> asks for the license to be
    /// fetched from the server.
    /// </summary>
    Task<Mimebex.Licensing.Contracts.LicenseView> GetCurrentAsync(CancellationToken ct = default, bool forceRefresh = false);
}
