using Mimebex.Excel.Blueprints.Core.Canonical;

namespace Mimebex.Excel.Blueprints.Core;

/// <summary>
/// Provides methods for retrieving Excel blueprints from a data source.
/// </summary>
public interface IExcelBlueprintRepository
{
    /// <summary>
    /// Asynchronously retrieves all available listings from the data source.
    /// </summary>
    /// <param name="cancellationToken">A token that can be used to monitor for cancellation requests during the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a read-only list of <see cref="ExcelBlueprint"/>
    /// instances representing all discovered Blueprints.</returns>
    Task<IReadOnlyList<ExcelBlueprint>> GetAllAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously retrieves a <see cref="ExcelBlueprint"/> that matches the specified identifier or URI.
    /// </summary>
    /// <param name="id">The identifier of the resource to retrieve. This can be an ID, a URI, or a slug, depending on the
    /// type of resource.</param>
    /// <param name="cancellationToken">A token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a <see cref="ExcelBlueprint"/> that matches the
    /// specified criteria.</returns>
    Task<ExcelBlueprint?> GetByIdAsync(string id, CancellationToken cancellationToken = default);
}
