using System.Diagnostics.CodeAnalysis;

namespace Mimebex.Features;

/// <summary>
/// Resolves a feature id to its <see cref="FeatureDescriptor"/> — the catalog-shaped dependency this
/// package's public API is substitutable over, distinct from whatever concrete structure an application
/// happens to build its flags into.
/// </summary>
/// <remarks>
/// <para>
/// The interface is the seam that lets a different catalog implementation be added later without any
/// caller of <see cref="IFeatureGate"/> or
/// <see cref="FeatureServiceCollectionExtensions.AddFeatureManagement"/> needing to change.
/// </para>
/// </remarks>
public interface IFeatureCatalog
{
    /// <summary>Every declared descriptor, enumeration order unspecified.</summary>
    IReadOnlyCollection<FeatureDescriptor> All { get; }

    /// <summary>True if <paramref name="featureId"/> has a declared descriptor.</summary>
    bool Contains(string featureId);

    /// <summary>
    /// Attempts to resolve <paramref name="featureId"/>. Non-throwing counterpart to <see cref="Get"/>,
    /// for call sites that legitimately need to tolerate an unknown id (e.g. processing an external
    /// input that might name a flag this build doesn't define) rather than treating it as a programmer
    /// error.
    /// </summary>
    bool TryGet(string featureId, [NotNullWhen(true)] out FeatureDescriptor? descriptor);

    /// <summary>
    /// Resolves <paramref name="featureId"/>.
    /// </summary>
    /// <exception cref="KeyNotFoundException">No descriptor with this id was declared at build time.
    /// Deliberately loud: querying an undeclared flag is almost certainly a typo or a forgotten
    /// catalog entry — a silent <c>false</c> here would be indistinguishable from a real cohort
    /// decision.</exception>
    FeatureDescriptor Get(string featureId);
}
