namespace Mimebex.Features;

/// <summary>
/// Minimal, module-lifecycle-shaped seam for feature-flag availability — the only surface this
/// package exposes to module lifecycle code rather than the full flag-query API.
/// </summary>
/// <remarks>
/// <para>
/// A module's id is by convention also a lowercase-kebab ASCII feature-flag id, though this package
/// does not enforce that structurally.
/// </para>
/// <para>
/// Exactly one method, deliberately, so no module can reach for feature-flag <i>management</i>
/// (rule authoring/catalog construction) and this package's boundary with modules stays small.
/// </para>
/// </remarks>
public interface IModuleFeatureGate
{
    /// <summary>True if the module with this id (the same
    /// lowercase-kebab ASCII id its declared flag uses — see <c>FeatureGateModuleAdapter</c>'s
    /// undeclared-id handling) should be allowed to load/contribute. An id with no matching descriptor
    /// in the <see cref="IFeatureCatalog"/> defaults to <c>true</c>, never <c>false</c>.</summary>
    bool IsAvailable(string moduleId);
}
