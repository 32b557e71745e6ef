namespace Mimebex.Features;

/// <summary>
/// One feature flag's declaration: a stable identifier, what it does, and the <see cref="IFeatureRule"/>
/// that decides — against a <see cref="FeatureContext"/> — whether the underlying capability is
/// currently available to this process.
/// </summary>
/// <remarks>
/// <para>
/// <b>Immutable by construction, not just by convention</b>: every property is <c>init</c>-only,
/// and the type has no method that would ever mutate a constructed instance — a
/// <see cref="FeatureCatalog"/>'s descriptors are never changed after the catalog is built, only
/// evaluated against different <see cref="FeatureContext"/>s.
/// </para>
/// <para>
/// <b>Why <c>Rule</c> is an <see cref="IFeatureRule"/> object rather than a serialized rule expression</b>:
/// see that type's docs — "change the rule" means "edit code, rebuild, reship".
/// </para>
/// </remarks>
/// <param name="Id">What the application code passes to <see cref="IFeatureGate.IsEnabled"/> to evaluate
/// this flag. Lowercase-kebab ASCII, documented at where the flag is declared.</param>
/// <param name="Description">A developer-facing sentence — why this flag exists and what it gates — not a
/// label shown to end users.</param>
/// <param name="Rule">The rule deciding the flag's value against a <see cref="FeatureContext"/>.</param>
public sealed record FeatureDescriptor(
    string Id,
    string Description,
    IFeatureRule Rule)
{
    /// <summary>
    /// <c>yyyy-MM-dd</c> — the UTC calendar date this flag was declared/introduced. Optional
    /// (<c>null</c>) for a flag with nothing meaningful to record here. Pure documentation: nothing
    /// reads this at evaluation time.
    /// </summary>
    public string? Since { get; init; }

    /// <summary>
    /// The issue number this flag is gating as of declaration, or <c>null</c> when not tracked.
    /// </summary>
    public int? Issue { get; init; }

    /// <summary>True (the default) if this flag should appear in a user-facing settings/advanced-toggle
    /// UI at all — i.e. it represents a deliberate product decision the user might reasonably override.
    /// False for a purely internal gate with no meaningful user-facing override story.</summary>
    public bool UserToggleable { get; init; } = true;
}
