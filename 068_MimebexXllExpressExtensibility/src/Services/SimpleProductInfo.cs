namespace Mimebex.XllExpress.Extensibility.Services;

/// <summary>
/// Minimal <see cref="IProductInfo"/> implementation.
///
/// Covers the most common case (Name, Version) without requiring a custom class;
/// <see cref="FunctionHelpUrlBase"/> is always empty.
/// </summary>
public sealed class SimpleProductInfo(string name, Version version) : IProductInfo
{
    /// <inheritdoc/>
    public string Name { get; } = name;

    /// <inheritdoc/>
    public Version Version { get; } = version;

    /// <inheritdoc/>
    public string FunctionHelpUrlBase => string.Empty;
}
