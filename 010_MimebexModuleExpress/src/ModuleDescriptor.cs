namespace Mimebex.ModuleExpress;

/// <summary>
/// Extended metadata about a module, populated by the module itself.
/// Provides additional business-level information beyond the [AppModule] attribute.
/// </summary>
public sealed class ModuleDescriptor
{
    /// <summary>
    /// Gets the module version (optional, defaults to 1.0.0).
    /// </summary>
    public Version Version { get; init; } = new(1, 0, 0);

    /// <summary>
    /// Gets the business description of what this module does.
    /// Used for documentation and UI display.
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether this module is mandatory (cannot be disabled).
    /// Core modules like Shared are typically mandatory.
    /// </summary>
    public bool IsMandatory { get; init; }

    /// <summary>
    /// Gets an optional path to a markdown readme file.
    /// </summary>
    public string? ReadmePath { get; init; }

    /// <summary>
    /// Gets an optional category for UI grouping.
    /// Examples: "Core", "Domain", "Agentic", "Integration".
    /// </summary>
    public string? Category { get; init; }
}
