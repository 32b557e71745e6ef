/*
 * Blueprint V2 reads: a small version call and a full package call; registration resolves both to
 * one singleton BlueprintApiClient.
 */
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Blueprints.Contracts.V2;

namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// Blueprint V2 API client abstraction.
/// </summary>
public interface IBlueprintApiClientV2
{
    Task<PackageVersionResponse?> GetV2PackageVersionAsync(CancellationToken ct = default);
    Task<BlueprintSnapshotPackageResponse?> GetV2PackageAsync(CancellationToken ct = default);
}
