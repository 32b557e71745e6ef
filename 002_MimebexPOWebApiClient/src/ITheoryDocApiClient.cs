using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Content.Contracts;

namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// API client abstraction for theory documentation.
/// </summary>
public interface ITheoryDocApiClient
{
    /// <summary>
    /// Method names carry no version, matching the /api/docs routes of TheoryDocApiClient.
    /// </summary>
    Task<PackageVersionResponse?> GetPackageVersionAsync(CancellationToken ct = default);
    Task<TheoryDocPackageResponse?> GetPackageAsync(CancellationToken ct = default);
}
