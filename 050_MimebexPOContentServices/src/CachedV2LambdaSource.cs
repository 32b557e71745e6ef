/*
 * Supplies V2 lambda snapshots through CachedPackageSource by providing the hooks it calls. The
 * client's V2 version endpoint gives the hash to compare, and its V2 package endpoint gives the
 * download. MapPackage passes the lambdas, categories and tags along unmodified.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimebex.PO.Web.Api.Client;
using Mimebex.PO.Web.Module.Lambdas.Contracts.V2;
using Mimebex.Setting;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.PO.Content.Services;

/// <summary>
/// Cached data source for V2 lambda snapshots from the PO.Web.Module.Lambdas module.
/// </summary>
public sealed class CachedV2LambdaSource : CachedPackageSource<LambdaSnapshotPackageResponse, GetLambdaSnapshotResponse>
{
    /// <summary>
    /// Settings key and file name for this source; the constructor resolves the file name through
    /// ICachePathProvider before passing it to the base class.
    /// </summary>
    public const string CacheHashSettingKey = "LambdaManager.V2CacheHash";
    public const string CacheFileName = "lambdas-v2.cache";

    private readonly ILambdaApiClientV2 _client;

    public CachedV2LambdaSource(
        ICachePathProvider cachePaths,
        ISettingService settings,
        ILoggerFactory loggerFactory,
        ILambdaApiClientV2 client)
        : base(settings, loggerFactory.CreateLogger<CachedV2LambdaSource>(),
              cachePaths.GetCacheFilePath(CacheFileName), CacheHashSettingKey)
    {
        _client = client;

        Logger.LogDebug("CachedV2LambdaSource initialized, cache at: {CachePath}",
            cachePaths.GetCacheFilePath(CacheFileName));
    }

    public override string ManifestKey => "content.lambdas.v2.version";

    protected override async Task<string?> GetApiVersionHashAsync(CancellationToken cancellationToken)
    {
        var response = await _client.GetV2PackageVersionAsync(cancellationToken);
        // A null version response produces a null hash rather than throwing.
        return response?.Hash;
    }

    protected override Task<LambdaSnapshotPackageResponse?> DownloadPackageAsync(CancellationToken cancellationToken)
    {
        // The client's task is returned as is, with no await in this method.
        return _client.GetV2PackageAsync(cancellationToken);
    }

    protected override string? GetPackageHash(LambdaSnapshotPackageResponse package) => package.Hash;

    protected override (List<GetLambdaSnapshotResponse> Items, List<string> Categories, List<string> Tags) MapPackage(LambdaSnapshotPackageResponse package)
    {
        // No conversion is applied; the snapshots go into the cache as received, with the
        // collections copied into fresh lists.
        var items = package.Lambdas.ToList();
        var categories = package.Categories.ToList();
        var tags = package.Tags.ToList();
        return (items, categories, tags);
    }
}
