using Mimebex.PO.Web.Module.Functions.Contracts.V1;

namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// Function Doc V1 API client abstraction.
/// </summary>
public interface IFunctionDocApiClientV1
{
    /// <summary>
    /// Uses its own version type, not the shared PackageVersionResponse.
    /// </summary>
    Task<FunctionDocPackageVersionResponse?> GetPackageVersionAsync(CancellationToken ct = default);
    Task<FunctionDocPackageResponse?> GetPackageAsync(CancellationToken ct = default);
}
