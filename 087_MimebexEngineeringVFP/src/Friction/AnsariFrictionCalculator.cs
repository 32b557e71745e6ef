using System.Diagnostics;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Holdup;
using Mimebex.Engineering.VFP.Models;
using static Mimebex.Engineering.VFP.Holdup.AnsariFlowPattern;

namespace Mimebex.Engineering.VFP.Friction;

/// <summary>
/// Calculates the friction factor using the method proposed by Ansari et. al. (1994)
/// </summary>
public class AnsariFrictionCalculator() : IFrictionFactorCalculator
{
    /// <summary>
    /// Calculates the steady-state friction factor using the Ansari methodology.
    /// </summary>
    /// <param name="conditions">The flow conditions.</param>
    public FrictionFactor Calculate(FlowConditions conditions)
    {
        // The pattern is re-derived from conditions, so it matches the holdup side only when both
        // see the same FlowConditions.
        var velocities = PatternFlow(conditions);
        var inputs = AnsariHoldup.Inputs(conditions);
        var pattern = AnsariHoldup.DetermineFlowPattern(velocities, inputs);

        return pattern switch
        {
            DispersedBubble => CalculateDispersedBubbleFriction(conditions),
            Bubble => CalculateBubbleFlowFriction(conditions),
            Slug => SlugFriction(conditions, AnsariHoldup.SolveSlugUnit(velocities, inputs)),
            Annular => CalculateAnnularFlowFriction(conditions),
            _ => throw new UnreachableException($"Unknown flow pattern: {pattern}")
        };
    }


    /// <summary>
    /// Calculate Friction factor in dispersed bubble flow (Dukler, Eq 8)
    /// </summary>
    private FrictionFactor CalculateDispersedBubbleFriction(FlowConditions conditions)
    {
        // Dispersed bubble weights properties by the no-slip fraction λL. Bubble flow weights them
        // by the slip holdup.
        double xL = conditions.LiquidInputFraction;

        // Two-phase density and viscosity (Dukler no-slip model, Eq 8)
        double rhoTP = conditions.LiquidDensityLbPerFt3 * xL + conditions.GasDensityLbPerFt3 * (1 - xL);
        double muTP = conditions.LiquidViscosityCP * xL + conditions.GasViscosityCP * (1 - xL);

        // Two-phase Reynolds number
        var reTP = ReynoldsNumber.From(1488 * rhoTP * conditions.MixtureVelocityFtPerS * conditions.DiameterFeet / muTP);

        // The Reynolds number is in field units: lb/ft³ · ft/s · ft / cP, scaled by 1488.
        return FrictionFactorCalculator.Chen(reTP, conditions.Roughness);
    }

    /// <summary>
    /// Calculate Friction factor in bubble flow (Dukler, Eq 6)
    /// </summary>
    private FrictionFactor CalculateBubbleFlowFriction(FlowConditions conditions)
    {
        // Two-phase density and viscosity (Dukler method, Eq 6)
        double hL = conditions.LiquidHoldup;
        // Uses the in-situ holdup carried in conditions, so it must already be computed before
        // friction is requested.
        double rhoTP = conditions.LiquidDensityLbPerFt3 * hL + conditions.GasDensityLbPerFt3 * (1 - hL);
        double muTP = conditions.LiquidViscosityCP * hL + conditions.GasViscosityCP * (1 - hL);

        // Two-phase Reynolds number (Dukler Eq 6)
        var reTP = ReynoldsNumber.From(1488 * rhoTP * conditions.MixtureVelocityFtPerS * conditions.DiameterFeet / muTP);

        return FrictionFactorCalculator.Chen(reTP, conditions.Roughness);
    }

    /// <summary>Convert the canonical conditions to the Ansari holdup pattern input.</summary>
    internal static FlowVelocities PatternFlow(FlowConditions conditions)
        => new(
            conditions.LiquidVelocityFtPerS,
            conditions.GasVelocityFtPerS,
            conditions.MixtureVelocityFtPerS,
            1 - conditions.LiquidInputFraction,
            conditions.LiquidInputFraction);

    /// <summary>
    /// Calculate Friction factor in slug/churn flow (Eq 31)
    /// Uses slug flow in-situ liquid holdup from unit cell solution
    /// </summary>
    internal static FrictionFactor SlugFriction(FlowConditions conditions, AnsariSlugUnit slug)
    {
        // Calculate two-phase flow parameters using slug flow properties (Eq 31)
        double hLLS = slug.HLLS;

        // Slug friction weights properties by the liquid-slug body holdup HLLS, not the overall
        // holdup.
        double rhoTP = conditions.LiquidDensityLbPerFt3 * hLLS + conditions.GasDensityLbPerFt3 * (1 - hLLS);
        double muTP = conditions.LiquidViscosityCP * hLLS + conditions.GasViscosityCP * (1 - hLLS);

        // Two-phase Reynolds number
        var reTP = ReynoldsNumber.From(1488 * rhoTP * conditions.MixtureVelocityFtPerS * conditions.DiameterFeet / muTP);

        return FrictionFactorCalculator.Chen(reTP, conditions.Roughness);
    }

    /// <summary>
    /// Calculate Friction factor in annular flow (Open Literature, Eq 8, 9, 14)
    /// </summary>
    private FrictionFactor CalculateAnnularFlowFriction(FlowConditions conditions)
    {
        double vg = conditions.GasVelocityFtPerS;
        double vl = conditions.LiquidVelocityFtPerS;
        double d = conditions.DiameterFeet;
        double rhoL = conditions.LiquidDensityLbPerFt3;
        double rhoG = conditions.GasDensityLbPerFt3;
        double muLCP = conditions.LiquidViscosityCP;
        double muGCP = conditions.GasViscosityCP;
        double sigma = conditions.SurfaceTensionDynesPerCm / 454.0;

        // Dimensionless group NwE for interface shear (Eq 9 - Open Literature)
        double nwe = 10000.0 * vg * (muGCP / 1488.0) / sigma * Math.Sqrt(rhoG / rhoL);

        // Dimensionless group X for liquid film thickness (Eq 8 - Open Literature)
        double xFilm = 1.0 - Math.Exp(-0.125 * Math.Max(0, nwe - 1.5));
        // At NwE ≤ 1.5 the film factor is 0. That makes hGC zero, so the two-phase properties are
        // pure gas.
        xFilm = Math.Max(0, Math.Min(1, xFilm));

        // Core gas holdup in annular flow
        double hGC = xFilm * vl / (xFilm * vl + vg);

        // Two-phase properties based on core gas holdup
        double rhoTP = rhoL * hGC + rhoG * (1 - hGC);
        double muTP = (muLCP * hGC) + (muGCP * (1 - hGC));

        // Two-phase friction velocity
        double vTP = xFilm * vl + vg;

        // Reynolds number for two-phase flow (Eq 8 - Open Literature)
        var reTP = ReynoldsNumber.From(1488.0 * rhoTP * vTP * d / muTP);

        // Chen returns a FrictionFactor; the cast exposes its raw dimensionless value.
        double fTP = ((DimensionlessBase)FrictionFactorCalculator.Chen(reTP, conditions.Roughness)).Dmnl;

        // Open Literature methodology for interface friction correction (Eq 14)
        double viRatio = 0.1 * Math.Sqrt(vl / (vg + vl));
        // Example: vl = 1 and vg = 24 give 0.1·√(1/25) = 0.02, which is exactly the lower bound.
        viRatio = Math.Max(0.02, Math.Min(0.2, viRatio));

        double dCorrectionFactor;
        // Above 0.9 the density-ratio term is dropped.
        if (xFilm > 0.9)
        {
            // Big core, very low film thickness
            dCorrectionFactor = 1.0 + 300.0 * viRatio;
        }
        else
        {
            // Example: rhoL/rhoG = 8 has a cube root of 2. With viRatio = 0.05 this gives 1 +
            // 24·2·0.05 = 3.4.
            dCorrectionFactor = 1.0 + 24.0 * Math.Pow(rhoL / rhoG, 1.0 / 3.0) * viRatio;
        }

        return FrictionFactor.From(fTP * dCorrectionFactor);
    }

}
