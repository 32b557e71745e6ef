namespace Mimebex.ModuleExpress;

/// <summary>
/// Represents the phases of a module's lifecycle.
/// </summary>
public enum ModuleLifecyclePhase
{
    /// <summary>
    /// The module instance is being created.
    /// </summary>
    Creating,

    /// <summary>
    /// The module is registering its services in the DI container.
    /// </summary>
    Configuring,

    /// <summary>
    /// The module is being initialized after the ServiceProvider has been built.
    /// </summary>
    Initializing,

    /// <summary>
    /// The module is being shut down.
    /// </summary>
    ShuttingDown
}
