namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Composite version descriptor for a <see cref="FunctionDocPackage"/>.
/// </summary>
public record FunctionDocPackageVersion(string Hash, int Count, string LastModified);
