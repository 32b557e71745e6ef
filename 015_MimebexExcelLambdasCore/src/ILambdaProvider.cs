using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// Lists, fetches and snapshots lambdas; only GetAsync declares a nullable result, GetSnapshotAsync
/// does not.
/// </summary>
public interface ILambdaProvider
{
    /// <summary>List lambdas, optionally filtered by a free-text query.</summary>
    Task<IReadOnlyList<LambdaListing>> ListAsync(
        string? text = null,
        CancellationToken cancellationToken = default);

    /// <summary>Fetch full detail by id or slug.</summary>
    Task<LambdaDetail?> GetAsync(string idOrSlug, CancellationToken cancellationToken = default);

    /// <summary>Build an ExcelStateSnapshot for a lambda by id or slug.</summary>
    Task<ExcelStateSnapshot> GetSnapshotAsync(string idOrSlug, CancellationToken cancellationToken = default);
}
