namespace Mimebex.Features;

/// <summary>
/// Single call-site seam for every feature-flag check this application (or a module it hosts) gates
/// behavior on: <c>gate.IsEnabled("flag-x")</c>, routing every query through one implementation
/// regardless of which application owns the flag or how it's authored.
/// </summary>
/// <remarks>
/// <para>
/// <b>Evaluate-on-every-call, no internal memoization</b>: a rule's output is expected to be stable for
/// a fixed <see cref="FeatureContext"/> across a batch of evaluations, but this interface does not cache
/// anything itself — if a caller wants a snapshot, it constructs a new <see cref="FeatureGate"/>
/// around a fresh context rather than reusing one across control lifetime.
/// </para>
/// <para>
/// <b>Throws, by design, on an id no <see cref="IFeatureCatalog"/> declares</b> — an undeclared flag is
/// a programmer error (typo, or a flag the catalog forgot), and a silent <c>false</c> would be
/// indistinguishable from a genuine "this cohort's rule resolved off" decision (see
/// <see cref="IFeatureCatalog.Get"/>).
/// </para>
/// </remarks>
public interface IFeatureGate
{
    /// <summary>True if the rule of the flag with this lowercase-kebab ASCII id evaluates to
    /// <c>true</c> for this gate's context.</summary>
    /// <exception cref="KeyNotFoundException"><paramref name="featureId"/> is not declared in the
    /// <see cref="IFeatureCatalog"/> this gate was constructed over.</exception>
    bool IsEnabled(string featureId);
}
