#nullable enable
namespace Mimebex.Excel.Lambdas.Core
{
    /// <summary>
    /// The lambda package's content version.
    /// </summary>
    /// <param name="Hash">Content hash of the package's functions.</param>
    /// <param name="Count">Functions currently in the package.</param>
    /// <param name="LastModified">Last-modified timestamp of the package's functions.</param>
    public record LambdaPackageVersion(string Hash, int Count, string LastModified);
}
