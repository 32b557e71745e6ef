using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Duns and Ros method for liquid holdup in multiphase flow.
/// Uses flow pattern-specific correlations based on field unit dimensionless numbers.
/// </summary>
public class DunsAndRosHoldup : ILiquidHoldupCalculator
{
    /// <summary>
    /// Calculates liquid holdup using the Duns and Ros method.
    /// </summary>
    public double Calculate(
        VfpFluidState state,
        FlowVelocities flow,
        Pipe pipe,
        Pressure pressure)
    {
        // Extract field values for correlation calculations
        double vsl = flow.LiquidFtPerS;
        // Every dimensionless number below divides by sigma, so a zero surface tension yields
        // infinity or NaN rather than an exception.
        double vsg = flow.GasFtPerS;
        double rhoL = state.LiquidDensity.LbPerFt3;
        double sigma = state.SurfaceTension.DynesPerCm;
        double diameter = pipe.InnerDiameter.Feet;
        double muL = state.LiquidViscosity.CP;

        // Calculate dimensionless numbers
        double liquidVelocityNumber = CalculateLiquidVelocityNumber(vsl, rhoL, sigma);
        // Nlv and Ngv share the factor 1.938·(ρL/σ)^0.25, so Ngv/Nlv always equals vsg/vsl.
        double gasVelocityNumber = CalculateGasVelocityNumber(vsg, rhoL, sigma);
        double diameterNumber = CalculateDiameterNumber(diameter, rhoL, sigma);
        double liquidViscosityNumber = CalculateLiquidViscosityNumber(muL, rhoL, sigma);

        // Determine flow pattern
        var pattern = DetermineFlowPattern(gasVelocityNumber, liquidVelocityNumber, diameterNumber);

        // Calculate holdup based on flow pattern
        double holdup = pattern switch
        {
            DunsRosFlowPattern.Bubble => CalculateBubbleFlowHoldup(
                liquidVelocityNumber, gasVelocityNumber, diameterNumber, liquidViscosityNumber, flow, state),
            DunsRosFlowPattern.Slug => CalculateSlugFlowHoldup(
                liquidVelocityNumber, gasVelocityNumber, diameterNumber, liquidViscosityNumber, flow, state),
            DunsRosFlowPattern.Transition => CalculateTransitionHoldup(
                liquidVelocityNumber, gasVelocityNumber, diameterNumber, liquidViscosityNumber, flow, state),
            DunsRosFlowPattern.Mist => flow.LiquidInputFraction, // No slip in mist flow
            _ => throw new System.Diagnostics.UnreachableException($"Unknown flow pattern: {pattern}")
        };

        return holdup;
    }

    /// <summary>
    /// Gets the flow pattern classification.
    /// </summary>
    public string GetFlowPattern(VfpFluidState state, FlowVelocities flow, Pipe pipe)
    {
        double rhoL = state.LiquidDensity.LbPerFt3;
        double sigma = state.SurfaceTension.DynesPerCm;
        double vsl = flow.LiquidFtPerS;
        double vsg = flow.GasFtPerS;
        double diameter = pipe.InnerDiameter.Feet;

        double liquidVelocityNumber = CalculateLiquidVelocityNumber(vsl, rhoL, sigma);
        double gasVelocityNumber = CalculateGasVelocityNumber(vsg, rhoL, sigma);
        double diameterNumber = CalculateDiameterNumber(diameter, rhoL, sigma);

        // This must use the same three numbers as Calculate so the reported pattern matches the
        // branch taken there. The viscosity number plays no part in the pattern, so it is not
        // computed.
        var pattern = DetermineFlowPattern(gasVelocityNumber, liquidVelocityNumber, diameterNumber);

        return $"DunsAndRos:{pattern}";
    }

    #region Flow Pattern Determination

    /// <summary>
    /// Determines flow pattern based on dimensionless numbers per Duns and Ros (field units).
    /// </summary>
    public static DunsRosFlowPattern DetermineFlowPattern(
        double Ngv,    // Gas velocity number
        double Nlv,    // Liquid velocity number
        double Nd)     // Diameter number
    {
        // Calculate bubble-slug transition (Equation 1)
        var (c1, c2) = GetBubbleSlugTransitionParameters(Nd);
        // The boundaries are tested in this order and the first one Ngv falls below wins. They are
        // not always increasing: at Nlv = 100 the slug boundary is 3650 but the mist boundary is
        // only about 2731, so Transition is never returned and any Ngv ≥ 3650 is Mist.
        double bubbleSlugTransition = c1 + c2 * Nlv;

        // Calculate slug-transition boundary
        double slugTransition = 50 + 36 * Nlv;

        // Calculate transition-mist boundary
        double transitionMist = 75 + 84 * Math.Pow(Nlv, 0.75);

        // Determine flow pattern
        if (Ngv < bubbleSlugTransition)
        {
            return DunsRosFlowPattern.Bubble;
        }
        else if (Ngv < slugTransition)
        {
            return DunsRosFlowPattern.Slug;
        }
        else if (Ngv < transitionMist)
        {
            return DunsRosFlowPattern.Transition;
        }
        else
        {
            return DunsRosFlowPattern.Mist;
        }
    }

    /// <summary>
    /// Gets the flow pattern boundaries based on dimensionless numbers.
    /// </summary>
    public static (double bubbleSlugTransition, double slugTransition, double transitionMist) GetFlowPatternBoundaries(double Nlv, double Nd)
    {
        // These are the same formulas as DetermineFlowPattern, and CalculateTransitionHoldup reads
        // its boundaries from here, so both must change together. For Nlv = 1 and Nd = 30 the
        // boundaries are 2.1, 86 and 159.
        var (c1, c2) = GetBubbleSlugTransitionParameters(Nd);
        double bubbleSlugTransition = c1 + c2 * Nlv;
        double slugTransition = 50 + 36 * Nlv;
        double transitionMist = 75 + 84 * Math.Pow(Nlv, 0.75);

        return (bubbleSlugTransition, slugTransition, transitionMist);
    }

    #endregion

    #region Dimensionless Numbers (Field Units)

    /// <summary>
    /// Liquid velocity number: Nlv = 1.938 * vsl * (ρL/σ)^0.25
    /// where vsl is in ft/s, ρL in lb/ft³, σ in dynes/cm.
    /// </summary>
    public static double CalculateLiquidVelocityNumber(double vsl, double rhoL, double sigmaDynesPerCm)
    {
        // For example, ρL = 62.4 and σ = 72 give (ρL/σ)^0.25 ≈ 0.965, so vsl = 1 ft/s gives Nlv ≈
        // 1.87.
        return 1.938 * vsl * Math.Pow(rhoL / sigmaDynesPerCm, 0.25);
    }

    /// <summary>
    /// Gas velocity number: Ngv = 1.938 * vsg * (ρL/σ)^0.25
    /// where vsg is in ft/s, ρL in lb/ft³, σ in dynes/cm.
    /// </summary>
    public static double CalculateGasVelocityNumber(double vsg, double rhoL, double sigmaDynesPerCm)
    {
        return 1.938 * vsg * Math.Pow(rhoL / sigmaDynesPerCm, 0.25);
    }

    /// <summary>
    /// Diameter number: Nd = 120.872 * d * (ρL/σ)^0.5
    /// where d is in feet, ρL in lb/ft³, σ in dynes/cm.
    /// </summary>
    public static double CalculateDiameterNumber(double diameter, double rhoL, double sigmaDynesPerCm)
    {
        // With the same fluid and d = 0.25 ft, Nd ≈ 28.1, which falls in the flat band of the
        // bubble-slug parameters.
        return 120.872 * diameter * Math.Sqrt(rhoL / sigmaDynesPerCm);
    }

    /// <summary>
    /// Liquid viscosity number: Nl = 0.15726 * μL * (1/(ρL*σ³))^0.25
    /// where μL is in cp, ρL in lb/ft³, σ in dynes/cm.
    /// </summary>
    public static double CalculateLiquidViscosityNumber(double muL, double rhoL, double sigmaDynesPerCm)
    {
        // With μL = 1 cP, ρL = 62.4 and σ = 72, Nl ≈ 0.00226, which is just inside the
        // medium-viscosity band of both constants tables.
        return 0.15726 * muL * Math.Pow(1.0 / (rhoL * Math.Pow(sigmaDynesPerCm, 3)), 0.25);
    }

    #endregion

    #region Bubble-Slug Transition Parameters

    /// <summary>
    /// Gets bubble-slug transition parameters based on Nd per Duns-Ros chart interpolation.
    /// </summary>
    private static (double c1, double c2) GetBubbleSlugTransitionParameters(double Nd)
    {
        double c1, c2;

        // The pieces join at both breakpoints: (1.0, 1.1) at Nd = 30 and (1.5, 1.5) at Nd = 75.
        // Above 75 both values keep rising linearly without a cap, for example 2.0 at Nd = 175.
        if (Nd <= 30.0)
        {
            c1 = 1.0;
            c2 = 1.1;
        }
        else if (Nd <= 75.0)
        {
            c1 = 1.0 + (Nd - 30.0) / 45.0 * 0.5;
            c2 = 1.1 + (Nd - 30.0) / 45.0 * 0.4;
        }
        else
        {
            c1 = 1.5 + (Nd - 75.0) / 100.0 * 0.5;
            c2 = 1.5 + (Nd - 75.0) / 100.0 * 0.5;
        }

        return (c1, c2);
    }

    #endregion

    #region Holdup Calculations

    /// <summary>
    /// Calculates holdup for bubble flow using Equation 8.
    /// Reference: Duns & Ros (1963).
    /// </summary>
    private double CalculateBubbleFlowHoldup(
        double Nlv, double Ngv, double Nd, double Nl,
        FlowVelocities flow, VfpFluidState state)
    {
        // C3/Nd makes the factor negative when Nd is below C3/C2 (about 20.4 with the
        // low-viscosity constants). The gas term then lowers the slip instead of raising it.
        var (C0, C1, C2, C3) = GetBubbleFlowParameters(Nl);

        // Factor in denominator: C2 - C3/Nd
        double denominatorFactor = C2 - C3 / Nd;

        // Gas velocity normalized
        double gasVelocityTerm = Ngv / (1.0 + Nlv);

        // Equation 8: slip velocity in ft/s
        double slipVelocityFtPerS = C0 + C1 * Nlv
            + denominatorFactor * gasVelocityTerm * gasVelocityTerm;

        // Convert slip velocity to holdup using no-slip intersection method
        return CalculateHoldupFromSlipVelocity(slipVelocityFtPerS, flow, state);
    }

    /// <summary>
    /// Calculates holdup for slug flow.
    /// Reference: Duns & Ros (1963) Equations 5-7.
    /// </summary>
    private double CalculateSlugFlowHoldup(
        double Nlv, double Ngv, double Nd, double Nl,
        FlowVelocities flow, VfpFluidState state)
    {
        // With the low-viscosity constants C1 = C2 = 0, so the slip reduces to Ngv^0.982 / (1 +
        // 0.025·Nlv)².
        var (C1, C2, C3) = GetSlugFlowParameters(Nl);

        // Diameter-dependent intermediate (Equation 7)
        double diameterSlip = 0.029 * Nd + C2;

        // Reynolds-like factor (Equation 6)
        double reynoldsFactor = 1.0 + C3 * Nlv;

        // Equation 1: slip velocity in ft/s
        double slipVelocityFtPerS = (1.0 + C1)
            * (Math.Pow(Ngv, 0.982) + diameterSlip)
            / (reynoldsFactor * reynoldsFactor);

        return CalculateHoldupFromSlipVelocity(slipVelocityFtPerS, flow, state);
    }

    /// <summary>
    /// Calculates holdup for transition flow using interpolation.
    /// </summary>
    private double CalculateTransitionHoldup(
        double Nlv, double Ngv, double Nd, double Nl,
        FlowVelocities flow, VfpFluidState state)
    {
        // This is only reached when Ngv lies in [slugTransition, transitionMist), so the factor is
        // in (0, 1]. It equals 1 at the slug boundary and tends to 0 at the mist boundary. With
        // Nlv = 1 (boundaries 86 and 159), Ngv = 122.5 gives a factor of 0.5.
        var (_, slugTransition, transitionMist) = 
            GetFlowPatternBoundaries(Nlv, Nd);

        // Calculate interpolation factor
        double interpolationFactor = (transitionMist - Ngv) / (transitionMist - slugTransition);

        // Calculate holdup for slug and mist patterns
        double slugHoldup = CalculateSlugFlowHoldup(Nlv, Ngv, Nd, Nl, flow, state);
        double mistHoldup = flow.LiquidInputFraction; // Mist flow has no slip

        // Linear interpolation in transition region
        return interpolationFactor * slugHoldup + (1.0 - interpolationFactor) * mistHoldup;
    }

    /// <summary>
    /// Converts slip velocity (ft/s) to liquid holdup using no-slip mixture velocity intersection.
    /// </summary>
    private double CalculateHoldupFromSlipVelocity(double S, FlowVelocities flow, VfpFluidState state)
    {
        // Scale slip velocity by the velocity number factor
        double vgl = S / (1.938 * Math.Pow(state.LiquidDensity.LbPerFt3 / state.SurfaceTension.DynesPerCm, 0.25));

        double Vm = flow.MixtureFtPerS;
        double Vsl = flow.LiquidFtPerS;

        // Handle edge cases
        const double SEpsilon = 1e-10;
        // Near zero slip the quadratic divides by almost nothing. Its limit there is the no-slip
        // value Vsl/Vm, which is returned directly.
        if (Math.Abs(vgl) < SEpsilon)
        {
            return flow.LiquidInputFraction;
        }

        // Solving: vgl * HL² + (Vm - vgl) * HL - Vsl = 0
        // HL = (vgl - Vm + √((Vm - vgl)² + 4 * vgl * Vsl)) / (2 * vgl)

        double discriminant = ((Vm - vgl) * (Vm - vgl)) + (4 * vgl * Vsl);
        // The quadratic follows from vgl = vsg/(1 − HL) − vsl/HL with Vm = vsg + vsl. For positive
        // vgl the + root lies in (0, 1]. Example: vgl = 1, Vm = 3, Vsl = 1 gives HL = (−2 + √8)/2
        // ≈ 0.414, above the no-slip 0.333.
        double holdup = (vgl - Vm + Math.Sqrt(discriminant)) / (2 * vgl);

        // This keeps the result a valid fraction when the slip value puts the root outside [0, 1].
        return Math.Max(0, Math.Min(1.0, holdup));
    }

    #endregion

    #region Correlation Constants Tables

    /// <summary>
    /// Gets bubble flow correlation constants based on Nl per Duns-Ros Table 3.
    /// Reference: Duns & Ros (1963).
    /// </summary>
    private static (double c0, double c1, double c2, double c3) GetBubbleFlowParameters(double Nl)
    {
        double c0, c1, c2, c3;

        // Each band is linear in Nl and meets its neighbours exactly at 0.002, 0.01 and 0.1. The
        // values are held flat below 0.002 and above 0.1. At Nl ≈ 0.00226, t ≈ 0.033 and c0 ≈
        // 1.187.
        if (Nl <= 0.002)
        {
            // Low viscosity
            c0 = 1.2; c1 = 0.24; c2 = 1.3; c3 = 26.5;
        }
        else if (Nl <= 0.01)
        {
            // Medium viscosity
            double t = (Nl - 0.002) / 0.008;
            c0 = 1.2 - t * 0.4; c1 = 0.24 - t * 0.06; c2 = 1.3 - t * 0.3; c3 = 26.5 - t * 6.5;
        }
        else if (Nl <= 0.1)
        {
            // High viscosity
            double t = (Nl - 0.01) / 0.09;
            c0 = 0.8 - t * 0.3; c1 = 0.18 - t * 0.08; c2 = 1.0 - t * 0.3; c3 = 20.0 - t * 8.0;
        }
        else
        {
            // Very high viscosity (extrapolate)
            c0 = 0.5; c1 = 0.1; c2 = 0.7; c3 = 12.0;
        }

        return (c0, c1, c2, c3);
    }

    /// <summary>
    /// Gets slug flow correlation constants based on Nl per Duns-Ros Table 4.
    /// Reference: Duns & Ros (1963).
    /// </summary>
    private static (double c1, double c2, double c3) GetSlugFlowParameters(double Nl)
    {
        double c1, c2, c3;

        // This follows the same band layout as the bubble table and is also continuous at 0.002,
        // 0.01 and 0.1.
        if (Nl <= 0.002)
        {
            // Low viscosity
            c1 = 0.0; c2 = 0.0; c3 = 0.025;
        }
        else if (Nl <= 0.01)
        {
            // Medium viscosity
            double t = (Nl - 0.002) / 0.008;
            c1 = t * 0.02; c2 = t * 0.1; c3 = 0.025 + t * 0.025;
        }
        else if (Nl <= 0.1)
        {
            // High viscosity
            double t = (Nl - 0.01) / 0.09;
            c1 = 0.02 + t * 0.08; c2 = 0.1 + t * 0.2; c3 = 0.05 + t * 0.05;
        }
        else
        {
            // Very high viscosity (extrapolate)
            c1 = 0.1; c2 = 0.3; c3 = 0.1;
        }

        return (c1, c2, c3);
    }

    #endregion
}
