using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Excel.Blueprints.Core;

/// <summary>
/// Exposes Blueprints listing to downstream services for discovery and retrieval.
/// </summary>
public interface IBlueprintProvider
{
    /// <summary>
    /// Retrieves a list of resources based on the optional search query.
    /// </summary>
    /// <param name="text">An optional search string used to filter the returned resources.</param>
    /// <param name="cancellationToken">A token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a read-only list of resource objects matching the search criteria.</returns>
    Task<IReadOnlyList<BlueprintListing>> ListAsync(
        string? text = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves detailed information for the specified blueprint.
    /// </summary>
    /// <param name="cancellationToken">A token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the blueprint detail that
    /// can be used to assemble an instance of <see cref="BlueprintItem"/>
    /// </returns>
    Task<BlueprintDetail> GetAsync(
        string idOrSlug,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves a snapshot of the state of the Blueprint.
    /// </summary>
    /// <param name="idOrSlug">blueprint identifier or slug</param>
    /// <param name="cancellationToken">An optional cancellation token to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains an <see cref="ExcelStateSnapshot"/>
    /// representing the current state of the spreadsheet.</returns>
    Task<ExcelStateSnapshot> GetSnapshotAsync(
        string idOrSlug,
        CancellationToken cancellationToken = default);
}
