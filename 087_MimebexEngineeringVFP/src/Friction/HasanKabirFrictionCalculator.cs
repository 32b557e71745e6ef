using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Friction;

/// <summary>
/// Chen friction factor stand-alone, for each Hasan &amp; Kabir flow pattern: the liquid
/// Reynolds number at the mixture velocity in bubble, slug and churn flow, and the gas-phase
/// Reynolds number weighted by core-liquid holdup in annular flow.
/// </summary>
public class HasanKabirFrictionCalculator : IFrictionFactorCalculator
{
    public HasanKabirFrictionCalculator()
    {
    }

    /// <summary>Friction factor, dispatching on the mechanistic flow pattern the same way HasanKabirFrictionGradientCalculator does.</summary>
    public FrictionFactor Calculate(FlowConditions conditions)
    {
        // The gas input fraction is taken as 1 − liquid input fraction, so the two always sum to
        // 1.
        var velocities = new FlowVelocities(
            conditions.LiquidVelocityFtPerS,
            conditions.GasVelocityFtPerS,
            conditions.MixtureVelocityFtPerS,
            1.0 - conditions.LiquidInputFraction, // gas input fraction
            conditions.LiquidInputFraction);      // liquid input fraction

        // Pattern inputs are built the same way as in HasanKabirFrictionGradientCalculator, so
        // both classes select the same pattern for the same conditions.
        var holdupUtil = Holdup.HasanKabirHoldup.Inputs(conditions);

        var pattern = Holdup.HasanKabirHoldup.DetermineFlowPattern(velocities, holdupUtil);

        // Bubble, DispersedBubble, Slug and Churn all get the same liquid-Re Chen factor; only
        // Annular differs.
        return pattern switch
        {
            Holdup.HasanKabirFlowPattern.Bubble => CalculateBubbleFlowFriction(conditions),
            Holdup.HasanKabirFlowPattern.DispersedBubble => CalculateBubbleFlowFriction(conditions),
            Holdup.HasanKabirFlowPattern.Slug => CalculateSlugFlowFriction(conditions),
            Holdup.HasanKabirFlowPattern.Churn => CalculateSlugFlowFriction(conditions),
            Holdup.HasanKabirFlowPattern.Annular => CalculateAnnularFlowFriction(conditions),
            _ => throw new System.Diagnostics.UnreachableException($"Unknown flow pattern: {pattern}"),
        };
    }

    /// <summary>Bubble flow friction factor: Chen correlation on the liquid Reynolds number at the mixture velocity.</summary>
    private FrictionFactor CalculateBubbleFlowFriction(FlowConditions conditions)
    {
        // Liquid density and viscosity are combined with the mixture velocity, not the superficial
        // liquid velocity.
        return FrictionFactorCalculator.Chen(
            ReynoldsNumber.From(1488.0 * conditions.LiquidDensityLbPerFt3 * conditions.MixtureVelocityFtPerS *
                               conditions.DiameterFeet / conditions.LiquidViscosityCP),
            conditions.Roughness);
    }

    /// <summary>Slug and churn flow use the same Chen method as in bubble flow.</summary>
    private FrictionFactor CalculateSlugFlowFriction(FlowConditions conditions)
    {
        return FrictionFactorCalculator.Chen(
            ReynoldsNumber.From(1488.0 * conditions.LiquidDensityLbPerFt3 * conditions.MixtureVelocityFtPerS *
                               conditions.DiameterFeet / conditions.LiquidViscosityCP),
            conditions.Roughness);
    }

    /// <summary>Annular flow friction: gas-phase Reynolds number weighted by core-liquid holdup.</summary>
    private FrictionFactor CalculateAnnularFlowFriction(FlowConditions conditions)
    {
        double gasDensity = conditions.GasDensityLbPerFt3;
        double gasVelocity = conditions.GasVelocityFtPerS;
        double diameter = conditions.DiameterFeet;
        double gasViscosity = conditions.GasViscosityCP;

        // Core liquid holdup from the entrainment calculation
        double eL = CalculateCoreLiquidHoldup(conditions);

        // Reynolds number based on gas phase
        double reynoldsNumber = 1488.0 * gasDensity * gasVelocity * diameter / gasViscosity;

        // A power law replaces Chen here; e.g. Re=1e6 with eL=0.1 gives 0.046·0.0631·8.5 ≈ 0.0247.
        return FrictionFactor.From(0.046 * Math.Pow(reynoldsNumber, -0.2) * (1.0 + 75.0 * eL));
    }

    /// <summary>
    /// Core liquid holdup EL from the Tabatabai and Kabir entrainment calculation.
    /// </summary>
    private double CalculateCoreLiquidHoldup(FlowConditions conditions)
    {
        double rhoL = conditions.LiquidDensityLbPerFt3;
        double rhoG = conditions.GasDensityLbPerFt3;
        double uL = conditions.LiquidViscosityCP;
        double uG = conditions.GasViscosityCP;
        double vsl = conditions.LiquidVelocityFtPerS;
        double vsg = conditions.GasVelocityFtPerS;

        // Mass flow ratio
        double rhoLvsl = rhoL * vsl;
        double rhoGvsg = rhoG * vsg;
        // x is the gas mass fraction; zero total mass flux gives NaN.
        double x = rhoGvsg / (rhoLvsl + rhoGvsg);

        // All-gas flow has no core liquid.
        if (x >= 1.0)
            return 0.0;

        // Tabatabai and Kabir empirical factor
        double xfactor = Math.Pow((1.0 - x) / x, 0.9) * Math.Sqrt(rhoG / rhoL) *
                         Math.Pow(uL / uG, 0.1);
        // The base is at least 1, so el lies in (0, 1]; at x=0 the factor is infinite and el
        // evaluates to 0.
        double el = Math.Pow(1.0 + Math.Pow(xfactor, 0.8), -0.378);

        return el;
    }
}
