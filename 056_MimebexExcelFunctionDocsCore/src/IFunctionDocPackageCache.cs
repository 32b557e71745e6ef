namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Provides the cached function-doc package and its version.
/// </summary>
public interface IFunctionDocPackageCache
{
    /// <summary>
    /// Read from the same cached package that GetPackageAsync returns.
    /// </summary>
    Task<FunctionDocPackageVersion> GetVersionAsync(CancellationToken ct = default);

    Task<FunctionDocPackage> GetPackageAsync(CancellationToken ct = default);
}
