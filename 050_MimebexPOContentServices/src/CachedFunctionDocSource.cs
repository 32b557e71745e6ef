/*
 * Serves function documentation from a package cache built on CachedPackageSource, answering both
 * repository lookups and catalog queries from one in-memory list. The overrides give the base
 * class what it needs: a version hash from the API client, the package download, the package's own
 * hash, and a mapping of the package into items, categories and tags. Every public read first
 * awaits the inherited GetAllAsync and then filters or projects the loaded list with plain LINQ.
 * Searching, id lookup and the catalog calls therefore share the same loaded data.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimebex.Content.Core;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.PO.Web.Api.Client;
using Mimebex.PO.Web.Module.Functions.Contracts.V1;
using Mimebex.Setting;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.PO.Content.Services;

/// <summary>
/// Cached data source for function documentation from the PO.Web.Module.Functions module.
/// Implements both IFunctionDocRepository and IFunctionDocCatalog.
/// </summary>
public sealed class CachedFunctionDocSource : CachedPackageSource<FunctionDocPackageResponse, FunctionDoc>,
    IFunctionDocRepository, IFunctionDocCatalog
{
    /// <summary>
    /// Settings key handed to the base constructor together with the resolved cache path; unlike
    /// the file name it is public.
    /// </summary>
    public const string CacheHashSettingKey = "FunctionBrowser.CacheHash";
    private const string CacheFileName = "functiondocs.cache";

    private readonly IFunctionDocApiClientV1 _client;

    public CachedFunctionDocSource(
        ICachePathProvider cachePaths,
        ISettingService settings,
        ILoggerFactory loggerFactory,
        IFunctionDocApiClientV1 client)
        : base(settings, loggerFactory.CreateLogger<CachedFunctionDocSource>(),
              cachePaths.GetCacheFilePath(CacheFileName), CacheHashSettingKey)
    {
        _client = client;

        // Logger comes from the base class and is the one created for this type in the base call;
        // the path is resolved a second time just for the message.
        Logger.LogDebug("CachedFunctionDocSource initialized, cache at: {CachePath}",
            cachePaths.GetCacheFilePath(CacheFileName));
    }

    // --- IFunctionDocRepository ---

    async Task<IReadOnlyList<FunctionDoc>> IFunctionDocRepository.GetAllAsync(
        CancellationToken cancellationToken)
    {
        // Explicit implementation that forwards to the inherited GetAllAsync, the same call every
        // other read in this class starts from.
        return await GetAllAsync(cancellationToken);
    }

    public async Task<FunctionDoc?> GetByIdAsync(string id,
        CancellationToken cancellationToken = default)
    {
        // Linear scan with a case-insensitive id comparison: "sum" finds "SUM". Nothing matching
        // yields null, and when ids differ only in case the earliest in list order wins.
        var docs = await GetAllAsync(cancellationToken);
        return docs.FirstOrDefault(d => d.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
    }

    public async Task<FunctionDocSearchResult> SearchAsync(FunctionDocSearchQuery query,
        CancellationToken cancellationToken = default)
    {
        var docs = await GetAllAsync(cancellationToken);

        IReadOnlyList<FunctionDoc> filtered;
        // An empty query hands back the loaded list itself rather than a filtered copy.
        if (query.IsEmpty)
        {
            filtered = docs;
        }
        else
        {
            filtered = docs.Where(d => MatchesQuery(d, query)).ToList();
        }

        // No paging is applied, so the total passed to the result is just the summary count: five
        // matches give a count of 5.
        var summaries = filtered.Select(FunctionDocSummary.FromFunctionDoc).ToList();

        return new FunctionDocSearchResult(summaries, summaries.Count);
    }

    // --- IFunctionDocCatalog ---

    public async Task<IReadOnlyList<string>> GetCategoriesAsync(
        CancellationToken cancellationToken = default)
    {
        // Ensure data is loaded
        await GetAllAsync(cancellationToken);
        // Returned as the base class holds it; nothing here derives categories from the loaded
        // docs.
        return CachedCategories;
    }

    public async Task<IReadOnlyList<string>> GetTagsAsync(
        CancellationToken cancellationToken = default)
    {
        // Ensure data is loaded
        await GetAllAsync(cancellationToken);
        return CachedTags;
    }

    // --- CachedPackageSource overrides ---

    public override string ManifestKey => "content.functions.version";

    protected override async Task<string?> GetApiVersionHashAsync(CancellationToken cancellationToken)
    {
        var response = await _client.GetPackageVersionAsync(cancellationToken);
        // A null version response yields a null hash rather than an exception.
        return response?.Hash;
    }

    protected override async Task<FunctionDocPackageResponse?> DownloadPackageAsync(CancellationToken cancellationToken)
    {
        return await _client.GetPackageAsync(cancellationToken);
    }

    protected override string? GetPackageHash(FunctionDocPackageResponse package) => package.Hash;

    protected override (List<FunctionDoc> Items, List<string> Categories, List<string> Tags) MapPackage(FunctionDocPackageResponse package)
    {
        // Each DTO becomes a FunctionDoc through MapToFunctionDoc, while categories and tags are
        // copied from the package as given, not gathered from the items.
        var items = package.FunctionDocs.Select(MapToFunctionDoc).ToList();
        var categories = package.Categories.ToList();
        var tags = package.Tags.ToList();
        return (items, categories, tags);
    }

    private static FunctionDoc MapToFunctionDoc(FunctionDocDto dto)
    {
        // The hub is taken from the category and then combined with the id, so both Metadata.Hub
        // and Metadata.Cid depend on Category as well as Id.
        var hub = FunctionDocCid.ExtractHub(dto.Category);
        var cid = FunctionDocCid.Generate(dto.Id, hub);

        // Id also fills Function and Slug. An unrecognised Source string falls back to Markdown.
        // Enum.TryParse compares case-sensitively by default and also accepts numeric strings.
        return new FunctionDoc
        {
            Id = dto.Id,
            Metadata = new FunctionDocMetadata
            {
                Function = dto.Id,
                Title = dto.Name,
                Category = dto.Category,
                Tags = dto.Tags.ToList(),
                Description = dto.Description,
                Slug = dto.Id,
                Cid = cid,
                Hub = hub,
            },
            SourceContent = dto.SourceContent,
            Description = dto.Description,
            Syntax = dto.Syntax,
            Parameters = dto.Parameters.Select(p => new FunctionDocParameter
            {
                Name = p.Name,
                Description = p.Description,
                Units = p.Units,
                Type = p.Type,
                IsOptional = p.IsOptional,
                DefaultValue = p.DefaultValue,
            }).ToList(),
            Theory = dto.Theory,
            References = dto.References.ToList(),
            Source = Enum.TryParse<FunctionDocSource>(dto.Source, out var source) ? source : FunctionDocSource.Markdown,
        };
    }

    /// <summary>
    /// Criteria combine with AND, and each is skipped when unset. Text must appear in the name, id
    /// or description, and any one of them suffices. Category must equal the query's, ignoring
    /// case. Every query tag must be among the doc's tags, so ["a","B"] matches a doc tagged
    /// ["b","a","c"] but not one tagged only ["a"].
    /// </summary>
    private static bool MatchesQuery(FunctionDoc doc, FunctionDocSearchQuery query)
    {
        if (!string.IsNullOrWhiteSpace(query.Text))
        {
            // Substring match ignoring case, so text "av" matches id "AVERAGE"; whitespace-only
            // text was already skipped above.
            if (!doc.Metadata.Name.Contains(query.Text, StringComparison.OrdinalIgnoreCase) &&
                !doc.Id.Contains(query.Text, StringComparison.OrdinalIgnoreCase) &&
                !doc.Description.Contains(query.Text, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        if (!string.IsNullOrWhiteSpace(query.Category))
        {
            // Whole-value comparison, not a substring test, so "Stat" does not match "Statistics".
            if (!doc.Metadata.Category.Equals(query.Category, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        if (query.Tags is { Count: > 0 })
        {
            if (!query.Tags.All(tag =>
                doc.Metadata.Tags.Any(t => t.Equals(tag, StringComparison.OrdinalIgnoreCase))))
            {
                return false;
            }
        }

        return true;
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
