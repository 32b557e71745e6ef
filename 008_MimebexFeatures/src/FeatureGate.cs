namespace Mimebex.Features;

/// <summary>
/// The canonical <see cref="IFeatureGate"/> implementation: looks a flag up in the catalog and evaluates
/// its rule once per call — see <see cref="IFeatureGate"/>'s class-level notes for the "no internal
/// memoization" contract this exists to honor.
/// </summary>
/// <remarks>
/// Registered as a singleton (<see cref="FeatureServiceCollectionExtensions"/>): both of
/// this class's dependencies (<see cref="IFeatureCatalog"/>, a fixed <see cref="FeatureContext"/>) are
/// themselves immutable for the life of the process, so there's no per-request/per-scope state to
/// isolate one gate instance from another.
/// </remarks>
public sealed class FeatureGate : IFeatureGate
{
    private readonly IFeatureCatalog _catalog;
    private readonly FeatureContext _context;

    public FeatureGate(IFeatureCatalog catalog, FeatureContext context)
    {
        ArgumentNullException.ThrowIfNull(catalog);
        ArgumentNullException.ThrowIfNull(context);
        _catalog = catalog;
        _context = context;
    }

    /// <summary>
    /// Get throws KeyNotFoundException for an undeclared id. The rule runs on every call with no
    /// caching, but always against the same fixed context, so the built-in rules return the same
    /// result each time.
    /// </summary>
    public bool IsEnabled(string featureId) => _catalog.Get(featureId).Rule.Evaluate(_context);
}
