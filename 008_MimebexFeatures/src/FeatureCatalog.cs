using System.Diagnostics.CodeAnalysis;

namespace Mimebex.Features;

/// <summary>
/// The queryable, read-only set of <see cref="FeatureDescriptor"/>s an application declares.
/// </summary>
/// <remarks>
/// <para>
/// Built once (typically via <see cref="FeatureCatalogBuilder"/>) and registered as a
/// singleton. Nothing about a descriptor changes at runtime — that's the whole point; <b>change a
/// descriptor → rebuild and reship</b>, which is exactly what's wanted for a closed product where a
/// flag's value is a build artifact, never a field-settable or auto-deployed value.
/// </para>
/// <para>
/// <b>Why declare flags in code rather than just querying a flag provider at runtime</b>: the catalog
/// is the answer to "what flags does this app even know about, and what does each one mean?". A flag
/// provider can tell you a flag's <i>value</i>; it can't tell you what an undeclared flag name is
/// supposed to be — is <c>"is-comment-enabled"</c> a typo, or a flag the code forgot to declare? With a
/// catalog, that's an unambiguous error at the query site, caught the first time the flag is checked,
/// not a silent <c>false</c>.
/// </para>
/// </remarks>
public sealed class FeatureCatalog : IFeatureCatalog
{
    private readonly Dictionary<string, FeatureDescriptor> _byId;

    /// <summary>Creates a catalog from an explicit collection of descriptors.</summary>
    /// <exception cref="ArgumentException">Two descriptors share the same <see cref="FeatureDescriptor.Id"/>.</exception>
    public FeatureCatalog(IEnumerable<FeatureDescriptor> descriptors)
    {
        ArgumentNullException.ThrowIfNull(descriptors);
        // Ordinal, so ids are case-sensitive: "is-comment-enabled" and "Is-Comment-Enabled" are
        // two different flags, and a lookup must use the declared casing exactly.
        _byId = new Dictionary<string, FeatureDescriptor>(StringComparer.Ordinal);
        foreach (FeatureDescriptor descriptor in descriptors)
        {
            ArgumentNullException.ThrowIfNull(descriptor);
            // TryAdd instead of the indexer, so a repeated id fails here rather than the later
            // descriptor silently winning. Input from FeatureCatalogBuilder.Build is already
            // unique under the same comparer.
            if (!_byId.TryAdd(descriptor.Id, descriptor))
            {
                throw new ArgumentException(
                    $"Duplicate feature id '{descriptor.Id}' in the feature catalog.",
                    nameof(descriptors));
            }
        }
    }

    /// <summary>
    /// A view over the dictionary, not a copy. It stays fixed because nothing writes to _byId after
    /// the constructor.
    /// </summary>
    public IReadOnlyCollection<FeatureDescriptor> All => _byId.Values;

    public bool Contains(string featureId) => _byId.ContainsKey(featureId);

    public bool TryGet(string featureId, [NotNullWhen(true)] out FeatureDescriptor? descriptor) =>
        _byId.TryGetValue(featureId, out descriptor);

    public FeatureDescriptor Get(string featureId) =>
        _byId.TryGetValue(featureId, out FeatureDescriptor? d)
            ? d
            : throw new KeyNotFoundException(
                $"Feature '{featureId}' is not declared in the feature catalog. Register it before querying it.");
}
