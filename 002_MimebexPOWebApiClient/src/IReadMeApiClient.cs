using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.ReadMe.Contracts;

namespace Mimebex.PO.Web.Api.Client;

/// <summary>
/// API client abstraction for readme templates.
/// </summary>
public interface IReadMeApiClient
{
    /// <summary>
    /// Shared PackageVersionResponse, under a name without the V2 prefix.
    /// </summary>
    Task<PackageVersionResponse?> GetVersionAsync(CancellationToken ct = default);
    Task<ReadMeTemplateResponse?> GetTemplateAsync(CancellationToken ct = default);
}
