namespace Mimebex.Features;

/// <summary>
/// Adapts a feature-flag gate (<see cref="IFeatureGate"/>) to module lifecycle code's
/// <see cref="IModuleFeatureGate"/>-shaped seam — the same way <see cref="FeatureGate"/> itself
/// adapts a <see cref="IFeatureCatalog"/>+<see cref="FeatureContext"/> pair into an
/// <see cref="IFeatureGate"/>.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why a catalog lookup guards the conversion</b>: a module id is by convention also a
/// lowercase-kebab feature-flag id, but this package doesn't <i>enforce</i> that relationship
/// structurally; a module id with no matching declared flag must not make
/// <see cref="IFeatureGate.IsEnabled"/> throw.
/// </para>
/// <para>
/// <b>Unknown ids default to available (true)</b>, so a module whose flag hasn't been declared yet keeps
/// loading exactly as it would without this seam.
/// </para>
/// </remarks>
public sealed class FeatureGateModuleAdapter : IModuleFeatureGate
{
    private readonly IFeatureGate _gate;
    private readonly IFeatureCatalog _catalog;

    public FeatureGateModuleAdapter(IFeatureGate gate, IFeatureCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(gate);
        ArgumentNullException.ThrowIfNull(catalog);
        _gate = gate;
        _catalog = catalog;
    }

    /// <summary>
    /// Contains comes first so || short-circuits before IsEnabled, which would throw for an
    /// undeclared id, and undeclared modules load. A declared id uses its rule, so a module
    /// declared with FeatureRules.Never is blocked.
    /// </summary>
    public bool IsAvailable(string moduleId) =>
        !_catalog.Contains(moduleId) || _gate.IsEnabled(moduleId);
}
