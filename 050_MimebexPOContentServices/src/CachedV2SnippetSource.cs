/*
 * Supplies V2 snippets through CachedPackageSource, fetching the version hash and package from the
 * snippets client. Each entry is turned into a SnippetDocument of string rows. Unlike the package
 * types handled alongside it, categories and tags are never taken from the package: MapPackage
 * returns them empty every time. Entries are cleaned while they are mapped, so the resulting items
 * hold no null rows or cells and no snippet made only of blank cells.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimebex.PO.Snippets;
using Mimebex.PO.Web.Api.Client;
using Mimebex.PO.Web.Module.Snippets.Contracts.V2;
using Mimebex.Setting;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.PO.Content.Services;

/// <summary>
/// Cached data source for V2 snippets from the PO.Web.Module.Snippets module.
/// Items are materialized as <see cref="SnippetDocument"/>.
/// </summary>
public sealed class CachedV2SnippetSource : CachedPackageSource<SnippetPackageResponse, Mimebex.PO.Snippets.SnippetDocument>
{
    /// <summary>
    /// Settings key and file name passed to the base constructor, with the file name resolved
    /// through ICachePathProvider.
    /// </summary>
    public const string CacheHashSettingKey = "Snippets.V2CacheHash";
    public const string CacheFileName = "snippets-v2.cache";

    private readonly ISnippetsApiClientV2 _client;

    public CachedV2SnippetSource(
        ICachePathProvider cachePaths,
        ISettingService settings,
        ILoggerFactory loggerFactory,
        ISnippetsApiClientV2 client)
        : base(settings, loggerFactory.CreateLogger<CachedV2SnippetSource>(),
              cachePaths.GetCacheFilePath(CacheFileName), CacheHashSettingKey)
    {
        _client = client;
    }

    public override string ManifestKey => "content.snippets.v2.version";

    protected override async Task<string?> GetApiVersionHashAsync(CancellationToken cancellationToken)
    {
        var response = await _client.GetV2PackageVersionAsync(cancellationToken);
        // A null version response gives a null hash.
        return response?.Hash;
    }

    protected override Task<SnippetPackageResponse?> DownloadPackageAsync(CancellationToken cancellationToken)
    {
        // Hands back the client's task without awaiting it here.
        return _client.GetV2PackageAsync(cancellationToken);
    }

    protected override string? GetPackageHash(SnippetPackageResponse package) => package.Hash;

    protected override (List<Mimebex.PO.Snippets.SnippetDocument> Items, List<string> Categories, List<string> Tags) MapPackage(SnippetPackageResponse package)
    {
        // A null Snippets list counts as empty. Entries that are null or have a blank Id are
        // dropped before conversion, and documents whose every cell is blank are dropped after it.
        // For example, Id "x" with cells [[null, " "], [""]] becomes [["", " "], [""]] and is then
        // discarded.
        var items = (package.Snippets ?? new List<SnippetEntryDto>())
            .Where(s => !string.IsNullOrWhiteSpace(s?.Id))
            .Select(ToDocument)
            .Where(d => d.Cells.Any(row => row.Any(c => !string.IsNullOrWhiteSpace(c))))
            .ToList();

        // Categories and tags are always empty lists here, whatever the package carries.
        return (items, new List<string>(), new List<string>());
    }

    internal static Mimebex.PO.Snippets.SnippetDocument ToDocument(SnippetEntryDto dto)
    {
        // A null cell list gives a document with no rows, a null row becomes an empty row, and a
        // null cell becomes an empty string, so every row and cell in the result is non-null.
        var rows = (dto.Cells ?? new List<List<string>>())
            .Select(row => (IReadOnlyList<string>)(row ?? new List<string>()).Select(c => c ?? string.Empty).ToList())
            .ToList();

        return new Mimebex.PO.Snippets.SnippetDocument(dto.Id, rows);
    }
}
