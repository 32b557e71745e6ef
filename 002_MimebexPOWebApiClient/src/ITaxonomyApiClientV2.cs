/*
 * Taxonomy V2 reads, implemented by TaxonomyApiClient and registered as a singleton under this
 * interface.
 */
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Taxonomy.Contracts.V2;

namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// Taxonomy V2 API client abstraction.
/// </summary>
public interface ITaxonomyApiClientV2
{
    Task<PackageVersionResponse?> GetV2PackageVersionAsync(CancellationToken ct = default);
    /// <summary>
    /// Downloads /api/v2/taxonomy/package via GetGzipPackageAsync.
    /// </summary>
    Task<TaxonomyPackageResponse?> GetV2PackageAsync(CancellationToken ct = default);
}
