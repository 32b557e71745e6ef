using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Friction;

/// <summary>
/// Fanning friction factor stand-alone: the state in which the Beggs and Brill [1973] 2003
/// SPE Monograph uses Chen friction factors, at a Reynolds number hardcoded to ten million.
/// </summary>
/// <remarks>
/// Calls Chen with the Gray effective roughness as the relative roughness and no-slip density
/// and mixture velocity, at a fixed Reynolds number of 1e7 — see
/// <see cref="GrayEffectiveRoughness.CalculateFrictionFactor"/>.
/// </remarks>
public class GrayFrictionCalculator : IFrictionFactorCalculator
{
    /// <summary>The Reynolds number the Gray friction factor is calculated at: ten million (see GrayEffectiveRoughness.CalculateFrictionFactor).</summary>
    public const double GrayReynoldsNumber = 1e7;

    /// <summary>
    /// Calculates the Gray Fanning friction factor, with the flow conditions converted through
    /// the field unit conversions.
    /// </summary>
    /// <remarks>
    /// At zero (or negative) mixture velocity the no-slip density is undefined and the friction
    /// factor indeterminate; a zero friction factor is returned instead.
    /// </remarks>
    public FrictionFactor Calculate(FlowConditions conditions)
    {
        // The zero check runs after the conversion, on the value actually used.
        double mixtureVelocityFtPerS = FieldUnitConversions.VelocityFtPerS(conditions.MixtureVelocityFtPerS);

        // At zero mixture velocity the film 28.5·σ/(ρn·vm²) is infinite and would be rejected by
        // RejectFilmFillingThePipe. Zero is returned instead, for negative velocities too.
        if (mixtureVelocityFtPerS <= 0.0)
            return FrictionFactor.From(0.0);

        // The roughness ratio is passed as is; only dimensional values go through the conversions.
        return FrictionFactor.From(GrayEffectiveRoughness.CalculateFrictionFactorDmnl(
            conditions.RoughnessDmnl,
            FieldUnitConversions.LengthFeet(conditions.DiameterFeet),
            FieldUnitConversions.SurfaceTensionLbmPerS2(conditions.SurfaceTensionDynesPerCm),
            FieldUnitConversions.DensityLbPerFt3(conditions.NoSlipDensityLbPerFt3),
            mixtureVelocityFtPerS,
            FieldUnitConversions.VelocityFtPerS(conditions.LiquidVelocityFtPerS),
            FieldUnitConversions.VelocityFtPerS(conditions.GasVelocityFtPerS)));
    }
}
