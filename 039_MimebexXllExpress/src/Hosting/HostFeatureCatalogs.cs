using Mimebex.Features;
using CanonicalCatalogBuilder = Mimebex.Features.FeatureCatalogBuilder;
using CanonicalDescriptor = Mimebex.Features.FeatureDescriptor;
using Mimebex.ModuleExpress;

namespace Mimebex.XllExpress.Hosting;

/// <summary>
/// Host-side helpers for building a <see cref="IFeatureCatalog"/> that mirrors the host's
/// module types 1:1.
/// </summary>
public static class HostFeatureCatalogs
{
    /// <summary>
    /// Assemble a <see cref="IFeatureCatalog"/> from an explicit list of module types and a
    /// rules dictionary.
    /// </summary>
    /// <param name="moduleTypes">
    /// The module types of this host. Each must have an entry in <paramref name="rules"/>.
    /// </param>
    /// <param name="rules">
    /// Mapping from each module type to its declared feature rule.
    /// </param>
    /// <param name="hostName">
    /// Host name used in the error message for a module without a rule.
    /// </param>
    public static IFeatureCatalog Build(
        IEnumerable<Type> moduleTypes,
        IReadOnlyDictionary<Type, IFeatureRule> rules,
        string hostName)
    {
        // hostName is not checked; it only appears in the error message.
        ArgumentNullException.ThrowIfNull(moduleTypes);
        ArgumentNullException.ThrowIfNull(rules);

        var builder = new CanonicalCatalogBuilder();

        foreach (var moduleType in moduleTypes)
        {
            // One module without a rule aborts the whole catalog. Rule entries for types not in
            // moduleTypes are ignored.
            if (!rules.TryGetValue(moduleType, out var rule))
            {
                throw new InvalidOperationException(
                    $"Module {moduleType.Name} is in GetModuleTypes but missing from {hostName}.Rules.");
            }

            // The descriptor's Id and Name come from the module's AppModuleAttribute.
            var attribute = AppModuleAttribute.FromType(moduleType);

            // A repeated module type doesn't throw, because the builder is asked to add or
            // replace.
            builder.AddOrReplace(new CanonicalDescriptor(attribute.Id, attribute.Name, rule));
        }

        return builder.Build();
    }
}
