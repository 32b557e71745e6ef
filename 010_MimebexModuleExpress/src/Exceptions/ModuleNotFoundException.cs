namespace Mimebex.ModuleExpress.Exceptions;

/// <summary>
/// Exception thrown when a module is not found.
/// </summary>
public class ModuleNotFoundException : ModularityException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ModuleNotFoundException"/> class.
    /// </summary>
    /// <param name="missingModuleName">The name of the module that was not found.</param>
    public ModuleNotFoundException(string missingModuleName)
        : base(missingModuleName, $"Module '{missingModuleName}' was not found.")
    {
        // Here ModuleName and MissingModuleName hold the same value.
        MissingModuleName = missingModuleName;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ModuleNotFoundException"/> class.
    /// </summary>
    /// <param name="missingModuleName">The name of the module that was not found.</param>
    /// <param name="dependentModuleName">The name of the module that depends on the missing module.</param>
    public ModuleNotFoundException(string missingModuleName, string dependentModuleName)
        : base(
            missingModuleName,
            $"Module '{dependentModuleName}' depends on '{missingModuleName}' which was not found.")
    {
        MissingModuleName = missingModuleName;
        // Stays null with the one-argument constructor. The parameter order is missing first,
        // dependent second, the reverse of ModuleDependencyDisabledException.
        DependentModuleName = dependentModuleName;
    }

    /// <summary>
    /// Gets the name of the module that was not found.
    /// </summary>
    public string MissingModuleName { get; }

    /// <summary>
    /// Gets the name of the module that depends on the missing module (if applicable).
    /// </summary>
    public string? DependentModuleName { get; }
}
