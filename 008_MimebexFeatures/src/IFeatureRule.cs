namespace Mimebex.Features;

/// <summary>
/// Decides whether a single feature/flag should be enabled, given the current <see cref="FeatureContext"/>.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why this is an interface with a small number of concrete built-ins rather than a serialized
/// rule-expression format</b>: see <see cref="FeatureRules"/> — the built-in set is intentionally
/// limited rather than a general expression language that would need its own versioning, parser, and
/// file-access story. Rules here are always compiled C#, edited like any other source change.
/// </para>
/// <para>
/// <b>Why <see cref="Describe"/> is part of this contract rather than something a caller derives on its
/// own</b>: a caller that wants a one-liner for a settings screen or diagnostics bundle shouldn't have
/// to know which concrete rule type produced a given descriptor just to format a human-readable summary.
/// </para>
/// </remarks>
public interface IFeatureRule
{
    /// <summary>True if this rule considers its feature enabled for the given context.</summary>
    bool Evaluate(FeatureContext context);

    /// <summary>A short human-readable summary of this rule.</summary>
    string Describe();
}
