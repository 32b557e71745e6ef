using Mimebex.Excel.Core;

namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Composite repository that aggregates documentation from multiple providers and fallbacks.
/// </summary>
public sealed class CompositeFunctionDocRepository : IFunctionDocRepository
{
    private readonly IReadOnlyList<IFunctionDocRepository> _providers;
    private readonly Func<IEnumerable<FunctionDoc>> _fallbackSource;

    private List<FunctionDoc>? _cachedDocs;
    private Dictionary<string, FunctionDoc>? _docLookup;

    /// <summary>
    /// Gets or sets whether to prioritize external markdown/yaml documentation over the built-in fallback documentation.
    /// </summary>
    public bool UseMarkdownFiles { get; set; }

    /// <summary>
    /// Initializes a new instance using a list of providers and no fallback.
    /// </summary>
    public CompositeFunctionDocRepository(IEnumerable<IFunctionDocRepository> providers)
    {
        _providers = providers.ToList();
    }

    /// <summary>
    /// Initializes a new instance using a list of providers and a dynamic fallback source.
    /// </summary>
    public CompositeFunctionDocRepository(IEnumerable<IFunctionDocRepository> providers, Func<IEnumerable<FunctionDoc>> fallbackSource)
    {
        _providers = providers.ToList();
        _fallbackSource = fallbackSource;
    }

    public async Task<IReadOnlyList<FunctionDoc>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        if (_cachedDocs is not null)
        {
            return _cachedDocs;
        }

        var allDocs = new List<FunctionDoc>();
        var documentedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (UseMarkdownFiles)
        {
            foreach (var provider in _providers)
            {
                var docs = await provider.GetAllAsync(cancellationToken).ConfigureAwait(false);
                foreach (var doc in docs)
                {
                    if (documentedIds.Add(doc.Id))
                    {
                        allDocs.Add(doc);
                    }
                }
            }
        }

        if (_fallbackSource is not null)
        {
            foreach (var doc in _fallbackSource())
            {
                if (documentedIds.Add(doc.Id))
                {
                    allDocs.Add(doc);
                }
            }
        }

        _cachedDocs = allDocs
            .OrderBy(d => d.Metadata.Category)
            .ThenBy(d => d.Id)
            .ToList();

        _docLookup = _cachedDocs.ToDictionary(d => d.Id, StringComparer.OrdinalIgnoreCase);

        return _cachedDocs;
    }

    public async Task<FunctionDoc?> GetByIdAsync(string id, CancellationToken cancellationToken = default)
    {
        var all = await GetAllAsync(cancellationToken).ConfigureAwait(false);
        return all.FirstOrDefault(d => d.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
    }
}
