using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.VFP.Friction;

/// <summary>
/// Helper for the Gray (1978) correlation, as used by the Beggs and Brill [1973] 2003 SPE
/// Monograph for its Mist flow pattern (Section 3.4.2.1): the pipe roughness is replaced by an
/// effective roughness that accounts for the liquid film on the pipe wall.
/// </summary>
/// <remarks>
/// The constants of the Gray correlation (the 28.5 effective roughness coefficient and
/// the 0.007 velocity-ratio threshold) live once in this class.
/// </remarks>
public static class GrayEffectiveRoughness
{
    /// <summary>The Gray effective roughness coefficient, σ/(ρn·vm²) · 28.5.</summary>
    public const double EffectiveRoughnessCoefficient = 28.5;

    /// <summary>
    /// Lower bound of the effective roughness (2.77E-5 ft).
    /// </summary>
    public const double MinimumEffectiveRoughnessFeet = 2.77e-5;

    /// <summary>The liquid-to-gas superficial velocity ratio below which the correlation blends.</summary>
    public const double VelocityRatioThreshold = 0.007;

    /// <summary>
    /// Calculates the Gray effective roughness at the mixture velocity, i.e. the pipe roughness
    /// replaced by the liquid-film term (blended with the pipe roughness at low liquid-to-gas
    /// velocity ratios), but never below the lower bound.
    /// </summary>
    /// <param name="pipeRoughness">The nominal pipe roughness.</param>
    /// <param name="diameter">The pipe diameter.</param>
    /// <param name="surfaceTension">The liquid surface tension.</param>
    /// <param name="averageDensity">The no-slip mixture density.</param>
    /// <param name="mixtureVelocity">The superficial mixture velocity.</param>
    /// <param name="liquidVelocity">The superficial liquid velocity.</param>
    /// <param name="gasVelocity">The superficial gas velocity (the velocity ratio requires a nonzero value).</param>
    /// <returns>The effective roughness, as a dimensionless ratio over the diameter.</returns>
    public static Roughness Calculate(
        Roughness pipeRoughness,
        Length diameter,
        InterfacialTension surfaceTension,
        Density averageDensity,
        Velocity mixtureVelocity,
        Velocity liquidVelocity,
        Velocity gasVelocity)
    {
        // The correlation works in feet, lbm/s², lb/ft³ and ft/s, so every measure is read in
        // those units.
        double effectiveRoughness = CalculateDmnl(
            pipeRoughness.Dmnl,
            diameter.Feet,
            surfaceTension.LbmPerS2,
            averageDensity.LbPerFt3,
            mixtureVelocity.FtPerS,
            liquidVelocity.FtPerS,
            gasVelocity.FtPerS);

        // The result is a ratio over the diameter, not a length.
        return Roughness.From(effectiveRoughness);
    }

    /// <summary>Internal; see Calculate for the parameter meanings.</summary>
    internal static double CalculateDmnl(
        double pipeRoughnessDmnl,
        double diameterFeet,
        double surfaceTensionLbmPerS2,
        double averageDensityLbPerFt3,
        double mixtureVelocityFtPerS,
        double liquidVelocityFtPerS,
        double gasVelocityFtPerS)
    {
        // This is the pipe roughness as a length in feet, so it can be blended with the film
        // thickness.
        double nominalEffectiveRoughness = pipeRoughnessDmnl * diameterFeet;
        // σ/(ρn·vm²): the thickness of the Gray liquid film.
        double liquidFilmThickness = EffectiveRoughnessCoefficient * surfaceTensionLbmPerS2 /
                                     (averageDensityLbPerFt3 * mixtureVelocityFtPerS * mixtureVelocityFtPerS);

        // Requires a nonzero gas velocity: zero liquid with zero gas gives NaN.
        double v = liquidVelocityFtPerS / gasVelocityFtPerS;
        // v=0 gives the pipe roughness, v ≥ 0.007 gives the film, and v=0.0035 lands halfway. The
        // blend is continuous at the threshold. E.g. σ=0.07, ρn=10, vm=10 gives a film of about
        // 0.002 ft.
        double effectiveRoughness = v >= VelocityRatioThreshold
            ? liquidFilmThickness
            : nominalEffectiveRoughness + v * (liquidFilmThickness - nominalEffectiveRoughness) / VelocityRatioThreshold;

        // The floor is in feet and is applied before dividing by the diameter.
        effectiveRoughness = Math.Max(effectiveRoughness, MinimumEffectiveRoughnessFeet);

        // e.g. 0.002 ft in a 0.25 ft pipe gives 0.008.
        return effectiveRoughness / diameterFeet;
    }

    /// <summary>
    /// Calculates the Gray Fanning friction factor: the Chen correlation at a fixed Reynolds
    /// number of ten million, with the Gray effective roughness as the relative roughness.
    /// </summary>
    /// <remarks>
    /// Throws when the Gray liquid film would fill the pipe (see RejectFilmFillingThePipe).
    /// </remarks>
    public static FrictionFactor CalculateFrictionFactor(
        Roughness pipeRoughness,
        Length diameter,
        InterfacialTension surfaceTension,
        Density averageDensity,
        Velocity mixtureVelocity,
        Velocity liquidVelocity,
        Velocity gasVelocity)
    {
        double frictionFactor = CalculateFrictionFactorDmnl(
            pipeRoughness.Dmnl,
            diameter.Feet,
            surfaceTension.LbmPerS2,
            averageDensity.LbPerFt3,
            mixtureVelocity.FtPerS,
            liquidVelocity.FtPerS,
            gasVelocity.FtPerS);

        return FrictionFactor.From(frictionFactor);
    }

    /// <summary>Internal; see CalculateFrictionFactor for the parameter meanings.</summary>
    internal static double CalculateFrictionFactorDmnl(
        double pipeRoughnessDmnl,
        double diameterFeet,
        double surfaceTensionLbmPerS2,
        double averageDensityLbPerFt3,
        double mixtureVelocityFtPerS,
        double liquidVelocityFtPerS,
        double gasVelocityFtPerS)
    {
        // The effective roughness is checked against the film limit before Chen runs, so an
        // oversize film fails with its own explanation.
        double effectiveRoughnessDmnl = CalculateDmnl(
            pipeRoughnessDmnl,
            diameterFeet,
            surfaceTensionLbmPerS2,
            averageDensityLbPerFt3,
            mixtureVelocityFtPerS,
            liquidVelocityFtPerS,
            gasVelocityFtPerS);

        // Values below the bounds' minimum are left to the roughness validation inside
        // TurbulentFlowByChenDmnl.
        RejectFilmFillingThePipe(effectiveRoughnessDmnl);

        // Because Re is fixed, the factor depends only on the effective roughness ratio.
        return FrictionFactorCalculator.TurbulentFlowByChenDmnl(
            1e7, effectiveRoughnessDmnl, EffectiveRoughnessBounds.Any);
    }

    /// <summary>
    /// Guards against the Gray film filling the pipe: the liquid film 28.5·σ/(ρn·vm²) grows as
    /// the mixture velocity falls; an effective roughness above the maximum of
    /// EffectiveRoughnessBounds.Any is rejected.
    /// </summary>
    /// <remarks>
    /// A pipe completely full of liquid film has no meaningful Gray friction factor, so the
    /// rejection is deliberate.
    /// </remarks>
    internal static void RejectFilmFillingThePipe(double effectiveRoughness)
    {
        var bounds = EffectiveRoughnessBounds.Any;
        // Only the upper limit is tested here; the film grows as 1/vm², so halving vm quadruples
        // it.
        if (effectiveRoughness > bounds.Max)
        {
            throw new ArgumentOutOfRangeException(
                nameof(effectiveRoughness),
                effectiveRoughness,
                $"Gray {bounds.Name} must be between {bounds.Min} and {bounds.Max} {bounds.Unit}: " +
                "the liquid film 28.5·σ/(ρn·vm²) fills the pipe at this low mixture velocity. " +
                $"Got: {effectiveRoughness}");
        }
    }
}
