using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimebex.ModuleExpress;

/// <summary>
/// Base class for application modules with typed lifecycle hooks and service access.
/// Optionally derive from this and use [AppModule] attribute for compile-time safety,
/// or implement IAppModule directly for full control.
/// </summary>
public abstract class AppModuleBase : IAppModule
{
    /// <summary>
    /// Created lazily from Services on first access. Reading Logger before
    /// OnInitialized(IServiceProvider) has run fails because Services is still null. It also throws
    /// if no ILoggerFactory is registered. Once created, the logger is cached, so a later call with
    /// another provider keeps the first logger.
    /// </summary>
    private ILogger? _logger;
    /// <summary>
    /// Runs only from OnInitialized(IServiceProvider), after Services is set, so Services and
    /// Logger are usable inside it.
    /// </summary>
    protected abstract void OnInitialized();

    /// <summary>
    /// Gets the service provider for resolving services during initialization.
    /// This is set after the DI container is built, before OnInitialized is called.
    /// </summary>
    protected IServiceProvider Services { get; private set; } = null!;

    /// <summary>
    /// Gets a logger for this module.
    /// </summary>
    protected ILogger Logger => _logger ??= Services.GetRequiredService<ILoggerFactory>().CreateLogger(GetType());

    /// <summary>
    /// Describes additional metadata about this module dynamically.
    /// Override to provide business-level information like stack, version, etc.
    /// Values here override [AppModule] attribute if both are specified.
    /// </summary>
    /// <returns>Descriptor with metadata about this module's business purpose.</returns>
    public virtual ModuleDescriptor Describe() => new();

    /// <summary>
    /// Called by the DI container during service registration.
    /// Register each module's services by implementing this method.
    /// </summary>
    /// <param name="services">The service collection to populate.</param>
    public virtual void ConfigureServices(IServiceCollection services)
    {
    }

    /// <summary>
    /// Called by the loader after the DI container is built.
    /// Sets Services then calls the parameterless OnInitialized.
    /// </summary>
    /// <param name="services">The built service provider.</param>
    public void OnInitialized(IServiceProvider services)
    {
        // Services must be assigned before the hook runs so the hook can resolve services. A null
        // provider throws here and the hook never runs.
        Services = services ?? throw new ArgumentNullException(nameof(services));
        OnInitialized();
    }

    /// <summary>
    /// Called by the loader during application shutdown.
    /// Override to perform cleanup, flush buffers, close connections, etc.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for shutdown timeout.</param>
    /// <returns>A task representing the shutdown operation.</returns>
    public virtual ValueTask OnShutdownAsync(CancellationToken cancellationToken) => ValueTask.CompletedTask;
}
