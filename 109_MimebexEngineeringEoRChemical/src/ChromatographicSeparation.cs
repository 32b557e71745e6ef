using System;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Chemical;

/// <summary>
/// The chromatographic-separation warning for surfactant + co-solvent/ASP flooding.
///
/// When the leading species (surfactant) adsorbs far more strongly than the trailing species
/// (co-solvent / alkali), the two component slugs travel apart — the surfactant lags behind the
/// co-solvent, and the chemistry optimised in the laboratory arrives diluted or not at all. This
/// is a named failure mode, not a recommendation.
///
/// <para><b>What this front door does — and does NOT do.</b> It reports the Henry-slope ratio
/// <c>K1 / K2</c> (the leading species' Langmuir slope over the trailing species'), where
/// K1 ≥ K2 — that is the separation driver. It exposes it as a named, banded measure so the
/// caller can see the risk. It does <b>NOT</b> solve the transport equations: predicting how far
/// the slugs actually separate, and how much the chemistry is diluted as a result, needs a
/// conservation-law solver and is out of scope here. A Henry ratio of 5 or 50 is not "the
/// chemistry fails by a factor of 5/50" — it is "they separate, by an unknown amount".</para>
///
/// <para><b>Caution threshold.</b> Chromatographic separation between adjacent species becomes
/// the dominant risk when their Henry slopes differ by roughly a factor of two or more. The
/// threshold is a caution, not a hard refusal.</para>
/// </summary>
public static class ChromatographicSeparation
{
    /// <summary>The Henry-slope-ratio caution threshold (dimensionless). A ratio at or above this
    /// value is the chromatographic-separation warning.</summary>
    public const double DefaultHenryRatioCaution = 2.0;

    /// <summary>
    /// The Henry-slope ratio for a competitive Langmuir pair, and whether the warning applies.
    /// </summary>
    /// <param name="leadingHenrySlope">Henry slope of the leading (slower, more strongly
    /// adsorbing) species — surfactant. Must be finite, non-negative, at most the library maximum.</param>
    /// <param name="trailingHenrySlope">Henry slope of the trailing (faster, less strongly
    /// adsorbing) species — co-solvent / alkali. Must be finite, strictly positive, at most the
    /// library maximum.</param>
    /// <param name="ratioCaution">The ratio at or above which the warning applies. Defaults to
    /// <see cref="DefaultHenryRatioCaution"/>.</param>
    public static ChromatographicWarning Warn(double leadingHenrySlope, double trailingHenrySlope,
        double ratioCaution = DefaultHenryRatioCaution)
    {
        // Both slopes share the Langmuir-coefficient bound, which admits zero. The strict
        // positivity of the trailing slope is checked separately below.
        ChemicalBounds.SurfactantLangmuirCoefficient.Validate(leadingHenrySlope, nameof(leadingHenrySlope));
        ChemicalBounds.SurfactantLangmuirCoefficient.Validate(trailingHenrySlope, nameof(trailingHenrySlope));
        // The caution is held to the Henry-ratio bound, so a threshold below 1 is refused. A ratio
        // is never below 1 here, so such a threshold could never fail to fire.
        ChemicalBounds.HenryRatio.Validate(ratioCaution, nameof(ratioCaution));
        // Guards the division below. A zero trailing slope would give an infinite ratio, or NaN
        // when both slopes are zero.
        if (trailingHenrySlope <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(trailingHenrySlope), trailingHenrySlope,
                "Chromatographic Henry ratio requires a strictly positive trailing slope.");
        }
        double ratio = leadingHenrySlope / trailingHenrySlope;
        // A reversed pair is refused rather than inverted, so HenryRatio is always at least 1 and
        // the leading and trailing roles keep their meaning.
        if (ratio < 1.0)
        {
            throw new ArgumentOutOfRangeException(nameof(leadingHenrySlope), leadingHenrySlope,
                $"Leading Henry slope ({leadingHenrySlope}) must be at least the trailing slope " +
                $"({trailingHenrySlope}). Swap the arguments if the trailer adsorbs more.");
        }
        // Both slopes can pass their own bound while the quotient leaves [1, 1e6]. For example,
        // 1e6 / 1e-3 = 1e9 throws here.
        ChemicalBounds.HenryRatio.Validate(ratio, nameof(ratio));
        // The comparison is inclusive. For 4.0 / 2.0 = 2.0 against the default 2.0, Separates is
        // true.
        bool separates = ratio >= ratioCaution;
        string message = separates
            ? $"Henry ratio {ratio:G4} ≥ {ratioCaution:G4}: surfactant and co-solvent will " +
              $"separate chromatographically (no transport solve)."
            : $"Henry ratio {ratio:G4} < {ratioCaution:G4}: adsorption contrast is below the caution.";
        return new ChromatographicWarning(ratio, separates, message);
    }
}

/// <summary>The chromatographic-separation front door's result.</summary>
public sealed class ChromatographicWarning
{
    /// <summary>Construct a warning result.</summary>
    public ChromatographicWarning(double henryRatio, bool separates, string message)
    {
        HenryRatio = henryRatio;
        Separates = separates;
        Message = message;
    }

    /// <summary>K1 / K2 — the Henry-slope ratio. ≥ 1 by construction (leading species first).</summary>
    public double HenryRatio { get; }

    /// <summary>True when <see cref="HenryRatio"/> ≥ the caution threshold — separation is the risk.</summary>
    public bool Separates { get; }

    /// <summary>Human-readable explanation, suitable for surfacing to front-end callers.</summary>
    public string Message { get; }
}
