namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Searches function docs and lists their categories and tags.
/// </summary>
public interface IFunctionDocCatalog
{
    Task<FunctionDocSearchResult> SearchAsync(FunctionDocSearchQuery query, CancellationToken cancellationToken = default);

    /// <summary>
    /// The package cache copies these lists, but they are not part of its hash.
    /// </summary>
    Task<IReadOnlyList<string>> GetCategoriesAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<string>> GetTagsAsync(CancellationToken cancellationToken = default);
}
