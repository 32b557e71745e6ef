/*
 * Supplies V2 blueprint snapshots through CachedPackageSource; this class only fills in the hooks
 * that base class calls. The version hash comes from the client's V2 version call and the package
 * from its V2 package call. MapPackage hands the package's blueprints, categories and tags over
 * unchanged, copied into new lists.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimebex.PO.Web.Api.Client;
using Mimebex.PO.Web.Module.Blueprints.Contracts.V2;
using Mimebex.Setting;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.PO.Content.Services;

/// <summary>
/// Cached data source for V2 blueprint snapshots from the PO.Web.Module.Blueprints module.
/// </summary>
public sealed class CachedV2BlueprintSource : CachedPackageSource<BlueprintSnapshotPackageResponse, GetBlueprintSnapshotResponse>
{
    /// <summary>
    /// Settings key and cache file name passed to the base constructor; the file name is resolved
    /// to a full path through ICachePathProvider.
    /// </summary>
    public const string CacheHashSettingKey = "BlueprintManager.V2CacheHash";
    public const string CacheFileName = "blueprints-v2.cache";

    private readonly IBlueprintApiClientV2 _client;

    public CachedV2BlueprintSource(
        ICachePathProvider cachePaths,
        ISettingService settings,
        ILoggerFactory loggerFactory,
        IBlueprintApiClientV2 client)
        : base(settings, loggerFactory.CreateLogger<CachedV2BlueprintSource>(),
              cachePaths.GetCacheFilePath(CacheFileName), CacheHashSettingKey)
    {
        _client = client;

        Logger.LogDebug("CachedV2BlueprintSource initialized, cache at: {CachePath}",
            cachePaths.GetCacheFilePath(CacheFileName));
    }

    public override string ManifestKey => "content.blueprints.v2.version";

    protected override async Task<string?> GetApiVersionHashAsync(CancellationToken cancellationToken)
    {
        var response = await _client.GetV2PackageVersionAsync(cancellationToken);
        // A null version response yields a null hash.
        return response?.Hash;
    }

    protected override Task<BlueprintSnapshotPackageResponse?> DownloadPackageAsync(CancellationToken cancellationToken)
    {
        // Returns the client's task directly instead of awaiting it in an async wrapper.
        return _client.GetV2PackageAsync(cancellationToken);
    }

    protected override string? GetPackageHash(BlueprintSnapshotPackageResponse package) => package.Hash;

    protected override (List<GetBlueprintSnapshotResponse> Items, List<string> Categories, List<string> Tags) MapPackage(BlueprintSnapshotPackageResponse package)
    {
        // Snapshot objects pass through as they are; only the three collections are copied into
        // new lists.
        var items = package.Blueprints.ToList();
        var categories = package.Categories.ToList();
        var tags = package.Tags.ToList();
        return (items, categories, tags);
    }
}
