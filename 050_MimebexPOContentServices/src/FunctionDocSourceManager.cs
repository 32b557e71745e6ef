using Microsoft.Extensions.Logging;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.XllExpress.DataSources;

namespace Mimebex.PO.Content.Services;

/// <summary>
/// Source manager for function docs: the cached source (see <see cref="CachedFunctionDocSource"/>), falling back to a
/// secondary provider. It implements the function-doc repository/catalog abstractions itself, so the XLL's contracts
/// resolve to it directly; it also reports a status line of its own (overriding <see cref="StatusMessage"/>).
/// </summary>
public sealed class FunctionDocSourceManager : FallbackSourceManager<FunctionDoc>, IFunctionDocRepository, IFunctionDocCatalog
{
    private readonly CachedFunctionDocSource _cachedSource;
    private readonly CompositeFunctionDocRepository? _fallbackSource;
    private readonly InMemoryFunctionDocCatalog _fallbackCatalog;

    // the IDs this add-in registers and the local docs behind them, loaded once from the fallback provider
    private HashSet<string>? _availableFunctionIds;
    private IReadOnlyList<FunctionDoc> _localDocs = [];

    // the last list the fill produced: the cached source's catalog doesn't know the locally-filled docs, so that list
    // is searched through the in-memory catalog instead
    private volatile IReadOnlyList<FunctionDoc>? _filledList;

    public FunctionDocSourceManager(
        CachedFunctionDocSource cachedSource,
        CompositeFunctionDocRepository fallbackSource,
        ILogger<FunctionDocSourceManager> logger)
        : base(logger)
    {
        _cachedSource = cachedSource;
        _fallbackSource = fallbackSource;
        // This catalog reads back through this manager, so it searches whatever snapshot
        // LoadWithFallbackAsync resolves, including a fallback or filled list.
        _fallbackCatalog = new InMemoryFunctionDocCatalog(this);

        // forward the cache's notifications to this manager's listeners
        _cachedSource.CacheUpdated += (_, _) => HandleCacheUpdated();
    }

    public override string StatusMessage => Status switch
    {
        DataSourceStatus.Loading => "Loading...",
        DataSourceStatus.CacheUpToDate => "Cache up to date",
        DataSourceStatus.CacheOffline => "Using cache (API offline)",
        DataSourceStatus.UsingFallback => _cachedSource.UpdatesEnabled ? "Using local docs (API offline)" : "Using built-in docs (updates off)",
        DataSourceStatus.Unavailable => "No function docs available",
        _ => string.Empty,
    };

    // IFunctionDocRepository: read from this manager's resolved (cached / fallback) snapshot
    public Task<IReadOnlyList<FunctionDoc>> GetAllAsync(CancellationToken cancellationToken = default)
        => LoadWithFallbackAsync(cancellationToken);

    public async Task<FunctionDoc?> GetByIdAsync(string id, CancellationToken cancellationToken = default)
    {
        var docs = await GetAllAsync(cancellationToken);
        // This scans the resolved snapshot. IDs match ignoring case, and an unknown ID gives null.
        return docs.FirstOrDefault(d => d.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
    }

    // IFunctionDocCatalog: delegate to the cached source's catalog, or to the in-memory catalog over this repository
    // while on the fallback or serving a locally-filled list.
    public async Task<FunctionDocSearchResult> SearchAsync(FunctionDocSearchQuery query, CancellationToken cancellationToken = default)
        => await (await GetCatalogAsync(cancellationToken)).SearchAsync(query, cancellationToken);

    public async Task<IReadOnlyList<string>> GetCategoriesAsync(CancellationToken cancellationToken = default)
        => await (await GetCatalogAsync(cancellationToken)).GetCategoriesAsync(cancellationToken);

    public async Task<IReadOnlyList<string>> GetTagsAsync(CancellationToken cancellationToken = default)
        => await (await GetCatalogAsync(cancellationToken)).GetTagsAsync(cancellationToken);

    private async Task<IFunctionDocCatalog> GetCatalogAsync(CancellationToken cancellationToken)
    {
        var docs = await LoadWithFallbackAsync(cancellationToken);
        // The cached source's catalog only knows the cached set, so it is used only when that set
        // is served unpadded. A fallback list, or the exact filled instance (matched by
        // reference), goes through the in-memory catalog.
        return !UsingFallback && !ReferenceEquals(docs, _filledList)
            ? _cachedSource
            : _fallbackCatalog;
    }

    protected override Task<IReadOnlyList<FunctionDoc>> LoadFromCachedSourceAsync(CancellationToken cancellationToken)
        => _cachedSource.GetAllAsync(cancellationToken);

    protected override bool HasLocalCache => _cachedSource.HasLocalCache;

    /// <summary>Forces a download into the cache.</summary>
    protected override Task ForceDownloadAsync(CancellationToken cancellationToken)
        => _cachedSource.DownloadAndCacheAsync(cancellationToken);

    protected override async Task<IReadOnlyList<FunctionDoc>?> GetFallbackItemsAsync(CancellationToken cancellationToken)
        => _fallbackSource is null ? null : await _fallbackSource.GetAllAsync(cancellationToken);

    protected override async Task OnBeforeLoadAsync(CancellationToken cancellationToken)
        => await EnsureAvailableFunctionIdsAsync(cancellationToken);

    /// <summary>The cached set, filtered to the functions this add-in registers, filled from the local set where needed.</summary>
    protected override IReadOnlyList<FunctionDoc> PostProcessCachedItems(IReadOnlyList<FunctionDoc> items)
        => FillFromLocal(FilterToAvailable(items));

    /// <summary>The IDs this add-in registers — loaded from the fallback provider.</summary>
    private async Task EnsureAvailableFunctionIdsAsync(CancellationToken cancellationToken)
    {
        // The set is loaded once, and later loads reuse it and the local docs.
        if (_availableFunctionIds is not null) return;

        if (_fallbackSource is not null)
        {
            // the local docs are the functions the add-in actually registers; everything else in the cached set is dropped
            var local = await _fallbackSource.GetAllAsync(cancellationToken);
            _localDocs = local;
            _availableFunctionIds = new HashSet<string>(local.Select(d => d.Id), StringComparer.OrdinalIgnoreCase);
            Logger.LogDebug("Loaded {Count} available function IDs from fallback provider", _availableFunctionIds.Count);
        }
        else
        {
            // With no fallback provider the set is empty, which FilterToAvailable treats as
            // keeping every cached doc. There are also no local docs to fill from.
            _availableFunctionIds = new HashSet<string>();
        }
    }

    /// <summary>
    /// Appends the local docs for functions the add-in registers that the cached set lacks (IDs compared ignoring case).
    /// The filled list is remembered so the catalog lookup can tell it apart.
    /// </summary>
    private IReadOnlyList<FunctionDoc> FillFromLocal(IReadOnlyList<FunctionDoc> docs)
    {
        var present = new HashSet<string>(docs.Select(d => d.Id), StringComparer.OrdinalIgnoreCase);
        // Example: cached SUM and AVG, local sum and MAX. Only MAX is appended, because sum
        // matches SUM ignoring case.
        var extra = _localDocs.Where(d => !present.Contains(d.Id)).ToList();
        // The input list itself is returned, so it is not taken for a filled list.
        if (extra.Count == 0) return docs;
        Logger.LogInformation("The cached function docs lack {Count} functions this add-in registers; using the add-in's own docs for them", extra.Count);
        // Cached docs keep their order and come first, and the local extras follow.
        IReadOnlyList<FunctionDoc> filled = [.. docs, .. extra];
        // This is stored before returning so GetCatalogAsync can recognise this exact instance by
        // reference. The field is volatile so the write is seen by lookups on other threads.
        _filledList = filled;
        return filled;
    }

    /// <summary>
    /// Filters the cached function docs to only include functions this add-in actually registers.
    /// </summary>
    private IReadOnlyList<FunctionDoc> FilterToAvailable(IReadOnlyList<FunctionDoc> docs)
    {
        // An empty set means "unknown" here, not "nothing registered", so nothing is filtered out.
        if (_availableFunctionIds is null || _availableFunctionIds.Count == 0)
        {
            return docs; // no filtering if we don't have the available IDs
        }

        // IDs compare ignoring case. Example: 300 cached docs against 120 registered IDs leaves at
        // most 120.
        var filtered = docs.Where(d => _availableFunctionIds.Contains(d.Id)).ToList();
        Logger.LogDebug("Filtered {Total} cached docs to {Available} available functions", docs.Count, filtered.Count);
        return filtered;
    }
}
