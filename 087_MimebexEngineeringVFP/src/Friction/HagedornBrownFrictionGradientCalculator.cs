using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Friction;

/// <summary>
/// Friction pressure gradient for Hagedorn and Brown: a Chen Fanning friction factor on the
/// no-slip density, the mixture velocity and the holdup-weighted viscosity.
/// </summary>
/// <remarks>
/// Its Chen Reynolds number uses the viscosity μ_L^HL·μ_G^HG and the mixture velocity; the
/// Fanning gradient form uses the square of the no-slip density in its numerator and the
/// in-situ density in its denominator.
/// </remarks>
internal sealed class HagedornBrownFrictionGradientCalculator : IFrictionGradientCalculator
{
    private const double GravitationalConstant = 32.174;

    public PressureGradient Calculate(FlowConditions conditions)
    {
        double mixtureVelocityFtPerS = conditions.MixtureVelocityFtPerS;
        double noSlipDensityLbPerFt3 = conditions.NoSlipDensityLbPerFt3;

        // μ_L^HL · μ_G^HG
        double effectiveViscosityCP =
            Math.Pow(conditions.LiquidViscosityCP, conditions.LiquidHoldup)
            * Math.Pow(conditions.GasViscosityCP, conditions.GasHoldup);

        // Re uses the no-slip density and mixture velocity with μL^HL·μG^HG; e.g. μL=2, μG=0.02
        // and both holdups 0.5 give 0.2 cP.
        double incompressibleFrictionFactor = FrictionFactorCalculator.Chen(
            ReynoldsNumber.From(StandardFrictionCalculator.CalculateReynoldsNumber(
                noSlipDensityLbPerFt3, effectiveViscosityCP, mixtureVelocityFtPerS, conditions.DiameterFeet)),
            conditions.Roughness).Dmnl;

        // The ratio ρn²/ρs reduces this to the plain Fanning form when the in-situ density equals
        // the no-slip density; e.g. ρn=40, ρs=50 scales that form by 0.8.
        double dpdLfriction =
            (2.0 * incompressibleFrictionFactor * noSlipDensityLbPerFt3 * noSlipDensityLbPerFt3 *
             mixtureVelocityFtPerS * mixtureVelocityFtPerS)
            / (GravitationalConstant * conditions.DiameterFeet * conditions.InSituDensityLbPerFt3 * 144.0);

        return PressureGradient.FromPsiPerFt(dpdLfriction);
    }
}
