namespace Mimebex.Features;

/// <summary>
/// Assembles an <see cref="IFeatureCatalog"/> by combining descriptors declared across multiple sources.
/// </summary>
/// <remarks>
/// <para><b>Why an additive builder</b>: an app's own declared flags ("is-comment-enabled",
/// "is-document-image-capture-enabled", etc.) and the flags each module contributes
/// (see <see cref="SeedModules"/>) are the same "feature flag" concept
/// declared by different owners — one builder combines them without a shared, mutable singleton
/// elsewhere.</para>
/// </remarks>
/// <example>
/// <code>
/// var builder = new FeatureCatalogBuilder()
///     .Add(new FeatureDescriptor("is-comment-enabled", "Comment module.", FeatureRules.Always))
///     .Add(new FeatureDescriptor("is-document-image-capture-enabled", "Document capture.", FeatureRules.Never))
///     .SeedModules(moduleIds);
/// FeatureCatalog catalog = builder.Build();
/// </code>
/// </example>
public sealed class FeatureCatalogBuilder
{
    /// <summary>
    /// Same ordinal comparer as FeatureCatalog, so any set Build hands over is already
    /// duplicate-free by that catalog's rules, and its constructor never throws on it.
    /// </summary>
    private readonly Dictionary<string, FeatureDescriptor> _byId = new(StringComparer.Ordinal);

    /// <summary>Adds a descriptor.</summary>
    /// <exception cref="ArgumentException"><paramref name="descriptor"/>'s <see cref="FeatureDescriptor.Id"/>
    /// is already present — a programmer error (the same flag declared from two sources), not a runtime
    /// condition a caller can reasonably recover from.</exception>
    public FeatureCatalogBuilder Add(FeatureDescriptor descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);
        // This also fails for an id an earlier SeedModules call added, so declare explicit
        // descriptors before seeding, or use AddOrReplace.
        if (!_byId.TryAdd(descriptor.Id, descriptor))
        {
            throw new ArgumentException(
                $"Feature id '{descriptor.Id}' is already registered.",
                nameof(descriptor));
        }
        return this;
    }

    /// <summary>
    /// Adds a descriptor, replacing any existing descriptor with the same
    /// <see cref="FeatureDescriptor.Id"/> — for an app intentionally overriding a module-contributed
    /// default (last registration wins).
    /// </summary>
    public FeatureCatalogBuilder AddOrReplace(FeatureDescriptor descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);
        // The indexer overwrites, so the last call for an id wins, whether the earlier entry came
        // from Add, AddOrReplace or SeedModules.
        _byId[descriptor.Id] = descriptor;
        return this;
    }

    /// <summary>
    /// Seeds a descriptor for every id in <paramref name="moduleIds"/> that the builder doesn't already
    /// contain, using <paramref name="defaultRule"/> (defaults to <see cref="FeatureRules.Always"/>) as
    /// its rule — so a module id that already has an explicit declared descriptor (e.g. a module whose
    /// real rule is <c>FeatureRules.FromVersion(...)</c>) is never overwritten by this blanket seed.
    /// <para>A seeded descriptor uses the id as its description and has
    /// <see cref="FeatureDescriptor.UserToggleable"/> set to <c>true</c>. Blank ids are skipped. A caller
    /// that wants a different rule for a specific id passes its own <paramref name="defaultRule"/>, or
    /// provides an explicit descriptor via <see cref="Add"/>/<see cref="AddOrReplace"/> for that id
    /// instead.</para>
    /// </summary>
    /// <param name="moduleIds">The module ids currently declaring at least one feature-flag id. May
    /// contain duplicates; a later duplicate is treated as "already present" by the first pass (it won't
    /// re-seed itself).</param>
    /// <param name="defaultRule">The rule to seed each newly-discovered descriptor with. Defaults to
    /// <see cref="FeatureRules.Always"/>.</param>
    public FeatureCatalogBuilder SeedModules(IEnumerable<string> moduleIds, IFeatureRule? defaultRule = null)
    {
        ArgumentNullException.ThrowIfNull(moduleIds);
        // A null defaultRule falls back to the shared Always instance.
        IFeatureRule rule = defaultRule ?? FeatureRules.Always;
        foreach (string id in moduleIds)
        {
            // Null, empty and whitespace-only ids are skipped without an error.
            if (string.IsNullOrWhiteSpace(id))
            {
                continue;
            }
            // Ignoring the TryAdd result means an id already present, whether declared earlier or
            // repeated in moduleIds, keeps its first descriptor. Every descriptor seeded in this
            // call shares the one rule instance.
            _byId.TryAdd(id, new FeatureDescriptor(id, id, rule) { UserToggleable = true });
        }
        return this;
    }

    /// <summary>True if a descriptor with this id is already present (declared or seeded).</summary>
    public bool Contains(string featureId) => _byId.ContainsKey(featureId);

    /// <summary>Builds the immutable <see cref="FeatureCatalog"/>.</summary>
    public FeatureCatalog Build() => new(_byId.Values);
}
