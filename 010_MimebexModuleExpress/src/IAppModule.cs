using Microsoft.Extensions.DependencyInjection;

namespace Mimebex.ModuleExpress;

/// <summary>
/// Represents a business module that can be registered in the application.
/// Modules can optionally implement Describe to provide business metadata.
/// </summary>
public interface IAppModule
{
    /// <summary>
    /// Describes additional metadata about this module.
    /// Implement to provide business-level information like stack, version, etc.
    /// </summary>
    /// <returns>Descriptor with metadata about this module's business purpose.</returns>
    ModuleDescriptor Describe() => new();

    /// <summary>
    /// Called by the DI container during service registration.
    /// Register each module's services by implementing this method.
    /// </summary>
    /// <param name="services">The service collection to populate.</param>
    void ConfigureServices(IServiceCollection services)
    {
    }

    /// <summary>
    /// Called by the loader after the DI container is built.
    /// Lifecycle hook that runs after service registration.
    /// Use this for initialization that requires the service provider.
    /// </summary>
    /// <param name="services">The built service provider.</param>
    void OnInitialized(IServiceProvider services);

    /// <summary>
    /// Called by the loader during application shutdown.
    /// Override to perform cleanup, flush buffers, close connections, etc.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for shutdown timeout.</param>
    /// <returns>A task representing the shutdown operation.</returns>
    ValueTask OnShutdownAsync(CancellationToken cancellationToken) => ValueTask.CompletedTask;
}
