/*
 * Fetches a taxonomy tree through the V2 API client and maps it into runtime nodes, supplying the
 * version hash, download and mapping steps to the generic cached-package base. Both the API's
 * version endpoint and the package carry a hash. The hash and the cache file name are passed to
 * the base constructor. Mapping is recursive: it drops nodes without a slug and items without an
 * ID or with an unrecognised kind, and sorts each level by Order.
 */
#nullable enable
using Microsoft.Extensions.Logging;
using Mimebex.PO.Taxonomy;
using Mimebex.PO.Web.Api.Client;
using Mimebex.PO.Web.Module.Taxonomy.Contracts.V2;
using Mimebex.Setting;
using Mimebex.Taxonomy;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.PO.Content.Services;

/// <summary>
/// The taxonomy tree as a V2 package: recursive nodes, versioned as a whole by the package hash (no per-item layer).
/// </summary>
public sealed class CachedV2TaxonomySource : CachedPackageSource<TaxonomyPackageResponse, TaxonomyNode>
{
    public const string CacheHashSettingKey = "Taxonomy.V2CacheHash";
    public const string CacheFileName = "taxonomy-v2.cache";

    /// <summary>
    /// Maps each enum name to its value ignoring case, so "Folder" and "folder" resolve alike;
    /// other kind strings find no entry.
    /// </summary>
    private static readonly Dictionary<string, TaxonomyItemKind> Kinds
        = Enum.GetValues<TaxonomyItemKind>().ToDictionary(k => k.ToString(), StringComparer.OrdinalIgnoreCase);

    private readonly ITaxonomyApiClientV2 _client;

    public CachedV2TaxonomySource(
        ICachePathProvider cachePaths,
        ISettingService settings,
        ILoggerFactory loggerFactory,
        ITaxonomyApiClientV2 client)
        : base(settings, loggerFactory.CreateLogger<CachedV2TaxonomySource>(), cachePaths.GetCacheFilePath(CacheFileName), CacheHashSettingKey)
    {
        _client = client;
    }

    public override string ManifestKey => "content.taxonomy.v2.version";

    /// <summary>
    /// A null version response yields a null hash.
    /// </summary>
    protected override async Task<string?> GetApiVersionHashAsync(CancellationToken cancellationToken)
        => (await _client.GetV2PackageVersionAsync(cancellationToken))?.Hash;

    protected override Task<TaxonomyPackageResponse?> DownloadPackageAsync(CancellationToken cancellationToken)
        => _client.GetV2PackageAsync(cancellationToken);

    protected override string GetPackageHash(TaxonomyPackageResponse package) => package.Hash;

    /// <summary>The wire DTO → the runtime tree, recursive; the package carries the whole tree, so there are no per-item IDs.</summary>
    protected override (List<TaxonomyNode> Items, List<string> Categories, List<string> Tags) MapPackage(TaxonomyPackageResponse package)
    {
        // Null roots count as empty. Roots with a null or blank slug are skipped, and the stable
        // OrderBy keeps package order among equal Order values.
        var roots = (package.Roots ?? [])
            .Where(r => !string.IsNullOrWhiteSpace(r?.Slug))
            .OrderBy(r => r.Order)
            .Select(ToNode)
            .ToList();
        // The package hash versions the whole tree, so the category and tag lists stay empty.
        return (roots, [], []);
    }

    /// <summary>
    /// Null slug, label and description become empty strings; children and items are filtered and
    /// sorted like the roots.
    /// </summary>
    internal static TaxonomyNode ToNode(TaxonomyNodeDto dto) => new()
    {
        Slug = dto.Slug ?? string.Empty,
        Label = dto.Label ?? string.Empty,
        Description = dto.Description ?? string.Empty,
        Level = dto.Level,
        Order = dto.Order,
        Children = (dto.Children ?? [])
            .Where(c => !string.IsNullOrWhiteSpace(c?.Slug))
            .OrderBy(c => c.Order)
            .Select(ToNode)
            .ToList(),
        Items = (dto.Items ?? [])
            .Where(i => !string.IsNullOrWhiteSpace(i?.Id))
            .OrderBy(i => i.Order)
            .Select(ToItem)
            .Where(i => i is not null)
            .Select(i => i!)
            .ToList(),
    };

    /// <summary>
    /// A null or unmatched kind returns null, which the caller filters out, so the item is dropped.
    /// </summary>
    private static TaxonomyItem? ToItem(TaxonomyItemDto dto)
        => Kinds.TryGetValue(dto.Kind ?? string.Empty, out var kind) ? new TaxonomyItem(dto.Id, kind, dto.Order) : null;
}
