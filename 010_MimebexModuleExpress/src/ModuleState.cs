namespace Mimebex.ModuleExpress;

/// <summary>
/// Represents the runtime state of a module instance.
/// Tracks the module's position in its lifecycle.
/// </summary>
public enum ModuleState
{
    /// <summary>
    /// Module instance created but lifecycle not yet started.
    /// </summary>
    NotStarted,

    /// <summary>
    /// Module is being created.
    /// </summary>
    Creating,

    /// <summary>
    /// Module is registering services in DI container.
    /// </summary>
    Configuring,

    /// <summary>
    /// Module is performing initialization logic.
    /// </summary>
    Initializing,

    /// <summary>
    /// Module lifecycle completed successfully.
    /// </summary>
    Initialized,

    /// <summary>
    /// Module is shutting down (cleanup phase).
    /// </summary>
    ShuttingDown,

    /// <summary>
    /// Module shutdown completed.
    /// </summary>
    ShutDown,

    /// <summary>
    /// Lifecycle failed permanently.
    /// </summary>
    Failed,

    /// <summary>
    /// Module is disabled and doesn't participate in lifecycle.
    /// </summary>
    Disabled
}
