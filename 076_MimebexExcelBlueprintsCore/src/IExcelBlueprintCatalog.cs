namespace Mimebex.Excel.Blueprints.Core;

/// <summary>
/// Provides lightweight catalog operations optimized for discovery and search.
/// </summary>
public interface IExcelBlueprintCatalog
{
    /// <summary>
    /// Executes a faceted search against the catalog using the specified search
    /// criteria and returns the matching results.
    /// </summary>
    /// <param name="query">The search criteria to use when querying the catalog. Specifies filters, sorting options, and pagination
    /// parameters.</param>
    /// <param name="cancellationToken">A token that can be used to monitor for cancellation requests during the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous search operation. The task result contains a collection of items that
    /// match the search criteria.</returns>
    Task<BlueprintSearchResult> SearchAsync(
        BlueprintSearchQuery query,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously retrieves the distinct set of categories for all blueprints.
    /// </summary>
    /// <param name="cancellationToken">A token that can be used to monitor for cancellation requests during the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a read-only list of unique
    /// category
    /// names.</returns>
    Task<IReadOnlyList<string>> GetCategoriesAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously retrieves the distinct set of tags for all blueprints.
    /// </summary>
    /// <param name="cancellationToken">A token that can be used to monitor for cancellation requests during the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a read-only list of unique tag
    /// names.</returns>
    Task<IReadOnlyList<string>> GetTagsAsync(
        CancellationToken cancellationToken = default);
}
