namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Retrieves function documentation.
/// </summary>
public interface IFunctionDocRepository
{
    /// <summary>
    /// The package cache hashes this result, and repository order does not affect the hash.
    /// </summary>
    Task<IReadOnlyList<FunctionDoc>> GetAllAsync(CancellationToken cancellationToken = default);

    Task<FunctionDoc?> GetByIdAsync(string id, CancellationToken cancellationToken = default);
}

/// <summary>
/// Exposes the active function-doc repository.
/// </summary>
public interface IFunctionDocRepositoryProvider
{
    IFunctionDocRepository Repository { get; }
}
