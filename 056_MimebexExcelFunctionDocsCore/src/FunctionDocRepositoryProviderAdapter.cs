namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Simple adapter that exposes a concrete <see cref="IFunctionDocRepository"/> instance
/// as an <see cref="IFunctionDocRepositoryProvider"/>.
/// </summary>
public sealed class FunctionDocRepositoryProviderAdapter : IFunctionDocRepositoryProvider
{
    /// <summary>
    /// Repository instance provided by this adapter.
    /// </summary>
    public IFunctionDocRepository Repository { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionDocRepositoryProviderAdapter"/> class.
    /// </summary>
    /// <param name="repository">Underlying repository instance.</param>
    public FunctionDocRepositoryProviderAdapter(IFunctionDocRepository repository)
    {
        // Null is rejected at construction, so Repository is never null. Every read returns this
        // same instance.
        Repository = repository ?? throw new ArgumentNullException(nameof(repository));
    }
}
