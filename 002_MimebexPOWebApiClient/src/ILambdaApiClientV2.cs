/*
 * Lambda V2 reads: a version lookup and a full package download, both nullable; registration maps
 * this to the singleton LambdaApiClient.
 */
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// Lambda V2 API client abstraction.
/// </summary>
public interface ILambdaApiClientV2
{
    Task<PackageVersionResponse?> GetV2PackageVersionAsync(CancellationToken ct = default);
    Task<LambdaSnapshotPackageResponse?> GetV2PackageAsync(CancellationToken ct = default);
}
