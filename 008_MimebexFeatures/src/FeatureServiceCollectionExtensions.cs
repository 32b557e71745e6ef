using Microsoft.Extensions.DependencyInjection;

namespace Mimebex.Features;

/// <summary>
/// <c>Microsoft.Extensions.DependencyInjection</c> registration helpers for this package, so a
/// feature flag is queryable anywhere the application's DI graph is built without threading a
/// flag-value primitive through every intermediate constructor.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why <see cref="FeatureContext"/> is an explicit parameter here rather than resolved from
/// configuration</b>: this package has no opinion on where an application's version,
/// update-channel setting, or debug-build signal comes from (see <see cref="FeatureContext"/>'s docs) —
/// the caller constructs the context (typically via <see cref="FeatureContext.Create"/>, or an
/// app-specific equivalent) and this method registers it and wires its consumers.
/// </para>
/// </remarks>
public static class FeatureServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="IFeatureCatalog"/> (as given), <see cref="FeatureContext"/> (as given),
    /// <see cref="IFeatureGate"/> (a <see cref="FeatureGate"/> constructed from the other two) and
    /// <see cref="IModuleFeatureGate"/> (a <see cref="FeatureGateModuleAdapter"/>), all as singletons.
    /// </summary>
    public static IServiceCollection AddFeatureManagement(
        this IServiceCollection services,
        IFeatureCatalog catalog,
        FeatureContext context)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(catalog);
        ArgumentNullException.ThrowIfNull(context);

        // The inferred service type is the parameter's type, IFeatureCatalog, so the catalog
        // resolves only as IFeatureCatalog, not as FeatureCatalog.
        services.AddSingleton(catalog);
        services.AddSingleton(context);
        // Both services are resolved from the container rather than captured. A later registration
        // of either one replaces what the gate receives, since a single resolve takes the last
        // registration.
        services.AddSingleton<IFeatureGate>(sp => new FeatureGate(
            sp.GetRequiredService<IFeatureCatalog>(),
            sp.GetRequiredService<FeatureContext>()));

        // Module-lifecycle seam: see IModuleFeatureGate's docs for why module lifecycle code takes this
        // seam rather than IFeatureGate directly.
        services.AddSingleton<IModuleFeatureGate, FeatureGateModuleAdapter>();

        return services;
    }
}
