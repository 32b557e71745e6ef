/*
 * Exposes asynchronous retrieval of a lambda package and its version.
 */
namespace Mimebex.Excel.Lambdas.Core;

public interface ILambdaPackageCache
{
    Task<LambdaPackageVersion> GetVersionAsync(CancellationToken ct = default);
    Task<LambdaPackage> GetPackageAsync(CancellationToken ct = default);
}
