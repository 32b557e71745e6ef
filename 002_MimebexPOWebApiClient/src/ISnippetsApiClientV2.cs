/*
 * Snippet V2 reads, implemented by SnippetsApiClient and registered as a singleton.
 */
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Module.Snippets.Contracts.V2;

namespace Mimebex.PO.Web.Api.Client;

public interface ISnippetsApiClientV2
{
    Task<PackageVersionResponse?> GetV2PackageVersionAsync(CancellationToken ct = default);
    /// <summary>
    /// Downloads via GetGzipPackageAsync from /api/v2/snippets/package.
    /// </summary>
    Task<SnippetPackageResponse?> GetV2PackageAsync(CancellationToken ct = default);
}
