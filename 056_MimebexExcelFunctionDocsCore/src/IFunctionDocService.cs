using Mimebex.Operations.Core;

namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Base service interface for Excel function documentation.
/// </summary>
public interface IFunctionDocService
{
    /// <summary>
    /// List all available Excel functions with their metadata.
    /// </summary>
    Task<Result<Mimebex.Excel.Functions.Core.FunctionListResult>> ListFunctions(
        string? category = null,
        CancellationToken ct = default);

    /// <summary>
    /// Get detailed information about a specific Excel function.
    /// </summary>
    Task<Result<Mimebex.Excel.Functions.Core.FunctionDocumentation>> GetFunctionInfo(
        string functionName,
        CancellationToken ct = default);

    /// <summary>
    /// Get list of available function categories.
    /// </summary>
    Task<Result<IReadOnlyList<string>>> GetFunctionCategories(CancellationToken ct = default);
}
