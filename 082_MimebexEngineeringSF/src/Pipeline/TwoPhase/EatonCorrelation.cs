/*
 * Estimates liquid holdup and total pressure gradient for gas–liquid flow in a pipe from
 * field-unit rates and fluid properties. Both public paths validate their inputs, turn the rates
 * into superficial velocities through TwoPhaseSuperficialVelocities, and return a fixed answer
 * when the mixture velocity is effectively zero. Holdup comes from four dimensionless groups fed
 * into a closed-form correlation, then clamped between the no-slip liquid fraction and 1. The
 * gradient method reuses that holdup, adds a friction term built on no-slip mixture properties to
 * an elevation term built on the slip density, and checks the sum through TwoPhaseGradientGuard.
 */
using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Process;

namespace Mimebex.Engineering.SF.Pipeline.TwoPhase;

/// <summary>
/// Eaton et al. (1967) Multi-Phase Pressure Gradient correlation for a horizontal or
/// near-horizontal pipe. Computes liquid holdup and pressure gradient from
/// flow conditions and fluid properties.
/// All rates in consistent field units (bbl/d, MMscf/d), pressure in psia.
/// </summary>
public static class EatonCorrelation
{
    // === GENERAL GRADIENT CONSTANTS ===
    private const double Gc = 32.174;    // lb-ft/(lbf·s²)

    /// <summary>
    /// Base pressure (psia) the holdup correlation's pressure term is referenced to.
    /// </summary>
    public const double HoldupBasePressurePsia = 14.65;

    // === LIQUID HOLDUP METHOD ===

    /// <summary>
    /// Computes liquid holdup using Eaton Multi-Phase Pressure Gradient correlation.
    /// </summary>
    /// <param name="flowingPressure">
    /// Flowing pressure in psia. The holdup correlation carries a P^0.05 factor
    /// referenced to 14.65 psia. The default 14.65 makes that factor identically 1.
    /// </param>
    public static double LiquidHoldup(
        double gasRate, double gasSpecificGravity, double liquidRate,
        double pipeDiameter, double gasDensity, double liquidDensity,
        double surfaceTension, double liquidViscosity,
        double flowingPressure = HoldupBasePressurePsia)
    {
        ValidateInputs(gasRate, gasSpecificGravity, liquidRate, pipeDiameter, gasDensity, liquidDensity, surfaceTension, liquidViscosity);
        ValidateFlowingPressure(flowingPressure);

        double diameterFt = pipeDiameter / 12.0;
        // Velocities come back in ft/s; the pipe diameter is passed in inches because Of does its
        // own conversion to feet.
        var (vsl, vsg) = TwoPhaseSuperficialVelocities.Of(gasRate, gasSpecificGravity, liquidRate, pipeDiameter, gasDensity);
        double vt = vsl + vsg;

        // Validation rejects the case where both rates are zero, so this branch catches only a
        // vanishingly small total velocity; it returns 1 when liquid dominates and 0 otherwise,
        // including on a tie.
        if (vt < 1e-10)
            return vsl > vsg ? 1.0 : 0.0;

        var (nlv, nvg, nd, nl) = CalculateDimensionlessGroups(vsl, vsg, diameterFt, liquidDensity, surfaceTension, liquidViscosity);
        double hlo = CalculateEatonHoldup(nlv, nvg, nd, nl, flowingPressure);
        // The result is never below the no-slip liquid fraction and never above 1. For example,
        // hlo = 0.2 with vsl/vt = 0.3 returns 0.3.
        return Math.Max(vsl / vt, Math.Min(1.0, hlo));
    }

    /// <summary>
    /// Computes liquid holdup from a material stream — resolves surface tension via PT.
    /// </summary>
    public static double LiquidHoldup(
        double gasRate, double gasSpecificGravity, double liquidRate,
        double pipeDiameter, double gasDensity, double liquidDensity,
        MaterialStream stream, double liquidViscosity,
        double flowingPressure = HoldupBasePressurePsia)
        => LiquidHoldup(gasRate, gasSpecificGravity, liquidRate, pipeDiameter, gasDensity, liquidDensity, TensionDynesPerCm(stream), liquidViscosity, flowingPressure);

    // === PRESSURE GRADIENT METHOD ===

    /// <summary>
    /// Computes total pressure gradient (psi/ft) using Eaton Multi-Phase Pressure Gradient.
    /// Dp/Dx = (Dp/Dx)f + (Dp/Dx)el
    /// <para><paramref name="flowingPressure"/> is the flowing pressure (psia) passed to
    /// the holdup correlation.</para>
    /// </summary>
    public static double PressureGradient(
        double gasRate, double gasSpecificGravity, double liquidRate,
        double pipeDiameter, double gasDensity, double liquidDensity,
        double gasViscosity, double liquidViscosity, double surfaceTension,
        double inclination = 0.0, double pipeRoughness = 0.0006,
        double flowingPressure = HoldupBasePressurePsia)
    {
        ValidateInputs(gasRate, gasSpecificGravity, liquidRate, pipeDiameter, gasDensity, liquidDensity, surfaceTension, liquidViscosity);
        ValidateFlowingPressure(flowingPressure);
        if (gasViscosity <= 0) throw new ArgumentOutOfRangeException(nameof(gasViscosity), "Gas viscosity must be positive.");
        // The roughness is validated in inches, and the relative roughness below divides it by the
        // diameter in inches, so the default 0.0006 in a 2 in pipe gives 0.0003.
        LengthBounds.AbsoluteRoughness.Validate(Length.FromInches(pipeRoughness));

        double diameterFt = pipeDiameter / 12.0;
        double relativeRoughness = pipeRoughness / pipeDiameter;

        var (vsl, vsg) = TwoPhaseSuperficialVelocities.Of(gasRate, gasSpecificGravity, liquidRate, pipeDiameter, gasDensity);
        double vm = vsl + vsg;

        if (vm < 1e-10)
        {
            // The zero-flow path still runs the guard, so a zero gradient is also checked against
            // the multi-phase bounds before it is returned.
            TwoPhaseGradientGuard.ValidateTotal(0.0, 0.0, 0.0);
            return 0.0;
        }

        // LiquidHoldup validates the inputs again and recomputes the velocities; its result is at
        // least lambdal, which keeps the holdup ratio used in the friction term at 1 or more.
        double hl = LiquidHoldup(gasRate, gasSpecificGravity, liquidRate, pipeDiameter, gasDensity, liquidDensity, surfaceTension, liquidViscosity, flowingPressure);
        double twoPhaseDensity = liquidDensity * hl + gasDensity * (1.0 - hl);
        double lambdal = vsl / vm;

        double frictionGradient = CalculateFrictionGradient(vm, diameterFt, liquidDensity, gasDensity, liquidViscosity, gasViscosity, lambdal, hl, relativeRoughness);
        double inclinationRad = inclination * Math.PI / 180.0;
        // Inclination is in degrees and uses the slip density weighted by holdup; 0° gives no
        // elevation term, and 90° gives the full mixture density divided by 144, which converts
        // lb/ft² per ft to psi/ft.
        double elevationGradient = twoPhaseDensity * Math.Sin(inclinationRad) / 144.0;
        double totalGradient = frictionGradient + elevationGradient;

        TwoPhaseGradientGuard.ValidateTotal(frictionGradient, elevationGradient, totalGradient);
        return totalGradient;
    }

    /// <summary>
    /// Computes pressure gradient from a material stream — resolves surface tension via PT.
    /// </summary>
    public static double PressureGradient(
        double gasRate, double gasSpecificGravity, double liquidRate,
        double pipeDiameter, double gasDensity, double liquidDensity,
        double gasViscosity, double liquidViscosity,
        MaterialStream stream,
        double inclination = 0.0, double pipeRoughness = 0.0006,
        double flowingPressure = HoldupBasePressurePsia)
        => PressureGradient(gasRate, gasSpecificGravity, liquidRate, pipeDiameter, gasDensity, liquidDensity, gasViscosity, liquidViscosity, TensionDynesPerCm(stream), inclination, pipeRoughness, flowingPressure);

    // === PRIVATE HELPERS ===
    private static (double nlv, double nvg, double nd, double nl) CalculateDimensionlessGroups(
        double vsl, double vsg, double diameterFt, double liquidDensity,
        double surfaceTension, double liquidViscosity)
    {
        // Both operands were checked positive in ValidateInputs, so the fractional powers here and
        // in nd and nl stay real.
        double sigmaRatio = Math.Pow(liquidDensity / surfaceTension, 0.25);

        double nlv = 1.938 * vsl * sigmaRatio;
        double nvg = 1.938 * vsg * sigmaRatio;
        double nd = 120.872 * diameterFt * Math.Sqrt(liquidDensity / surfaceTension);
        double nl = 0.15726 * liquidViscosity * Math.Pow(1 / (liquidDensity * Math.Pow(surfaceTension, 3)), 0.25);

        return (nlv, nvg, nd, nl);
    }

    private static double CalculateEatonHoldup(double nlv, double nvg, double nd, double nl, double flowingPressure)
    {
        // With effectively no gas velocity, the pipe is treated as full of liquid.
        if (nvg < 1e-15)
            return 1.0;

        // The floors keep the powers finite when liquid flow is zero. With liquidRate = 0, nlv is
        // 0, the denominator drops to 1e-15, the result is about 0, and the clamp in LiquidHoldup
        // leaves 0.
        double nlvSafe = Math.Max(nlv, 1e-15);
        double ndSafe = Math.Max(nd, 1e-15);
        double nlSafe = Math.Max(nl, 1e-15);

        // At 1465 psia the ratio is 100 and 100^0.05 ≈ 1.26, which raises the denominator and
        // therefore the holdup.
        double pressureTerm = flowingPressure / HoldupBasePressurePsia;
        double denominator = Math.Max(1.84 * Math.Pow(nlvSafe, 0.575) * Math.Pow(pressureTerm, 0.05) * Math.Pow(nlSafe, 0.1) / (nvg * Math.Pow(ndSafe, 0.0277)), 1e-15);
        // When the denominator equals 0.332 the holdup is 1/(1+1) = 0.5; larger denominators push
        // it toward 1 and smaller ones toward 0.
        return 1.0 / (1.0 + Math.Pow(0.332 / denominator, 1.1));
    }

    private static double CalculateFrictionGradient(double vm, double diameterFt,
        double liquidDensity, double gasDensity, double liquidViscosity, double gasViscosity,
        double lambdal, double hl, double roughness)
    {
        // The friction density and viscosity are no-slip averages weighted by lambdal, not by
        // holdup; slip enters only through the multiplier y.
        double densityTP = liquidDensity * lambdal + gasDensity * (1.0 - lambdal);
        double viscosityTP = ((liquidViscosity * lambdal) + (gasViscosity * (1.0 - lambdal))) * 0.00067197; // cp → lbm/(ft·s)

        double re = densityTP * vm * diameterFt / viscosityTP;
        double f = CalculateFrictionFactor(re, roughness);
        // The ratio is the holdup over the no-slip liquid fraction; the 1e-10 floor keeps the
        // division defined when there is no liquid.
        double y = CalculateTwoPhaseMultiplier(hl / Math.Max(lambdal, 1e-10), lambdal);

        // Fanning form 2fρv²/(gc·D), giving lbf/ft² per ft, with the final 144 converting that to
        // psi/ft.
        return (2.0 * f * densityTP * vm * vm * y) / (Gc * diameterFt * 144.0);
    }

    private static double CalculateFrictionFactor(double re, double roughness)
    {
        // Below Re 2100 the laminar Fanning value 16/Re is used; Re is positive here because vm is
        // nonzero and the viscosities are positive.
        if (re < 2100)
            return 16.0 / re;

        double relRough = roughness / 3.7065;
        // The roughness argument is the relative roughness passed down from PressureGradient, not
        // a length.
        double term2 = 5.0452 / re * Math.Log10(Math.Pow(roughness, 1.1098) / 2.8257 + Math.Pow(7.149 / re, 0.8981));
        double fSqrtInv = -4.0 * Math.Log10(relRough - term2);

        return 1.0 / (fSqrtInv * fSqrtInv);
    }

    private static double CalculateTwoPhaseMultiplier(double holdupRatio, double lambdal)
    {
        // A ratio at or below 1 means no slip beyond the no-slip fraction, so no extra friction is
        // applied.
        if (holdupRatio <= 1.0)
            return 1.0;

        double s = Math.Log(holdupRatio);
        // For a ratio of e, s = 1 and the exponent is 0.0523 + 3.182 − 0.8725 = 2.3618, giving
        // about 10.6; the negative cubic term eventually bends the curve down at large ratios,
        // which the floor of 1 below limits.
        double expTerm = Math.Exp(s * (0.0523 + 3.182 * s - 0.8725 * s * s));

        return Math.Max(1.0, expTerm);
    }

    private static void ValidateInputs(
        double gasRate, double gasSpecificGravity, double liquidRate,
        double pipeDiameter, double gasDensity, double liquidDensity,
        double surfaceTension, double liquidViscosity)
    {
        if (gasRate < 0) throw new ArgumentOutOfRangeException(nameof(gasRate), "Gas rate cannot be negative.");
        if (liquidRate < 0) throw new ArgumentOutOfRangeException(nameof(liquidRate), "Liquid rate cannot be negative.");
        // Rejecting both-zero rates ensures a positive total velocity wherever both rates are
        // exactly zero would otherwise reach the correlation.
        if (gasRate <= 0 && liquidRate <= 0) throw new ArgumentException("At least one of gas rate or liquid rate must be positive.");
        if (pipeDiameter <= 0) throw new ArgumentOutOfRangeException(nameof(pipeDiameter), "Pipe diameter must be positive.");
        GravityBounds.Gas.Validate(gasSpecificGravity);
        if (gasDensity <= 0) throw new ArgumentOutOfRangeException(nameof(gasDensity), "Gas density must be positive.");
        if (liquidDensity <= 0) throw new ArgumentOutOfRangeException(nameof(liquidDensity), "Liquid density must be positive.");
        if (surfaceTension <= 0) throw new ArgumentOutOfRangeException(nameof(surfaceTension), "Surface tension must be positive.");
        if (liquidViscosity <= 0) throw new ArgumentOutOfRangeException(nameof(liquidViscosity), "Liquid viscosity must be positive.");
    }

    private static double TensionDynesPerCm(MaterialStream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        // The stream value is in N/m and is converted to dynes/cm, so 0.02 N/m becomes 20
        // dynes/cm.
        return InterfacialTension.FromNewtonPerMetre(stream.InterfacialTension).DynesPerCm;
    }

    /// <summary>
    /// Rejects a zero or negative flowing pressure up front. The holdup correlation
    /// raises it to the 0.05 power, so a non-positive value would otherwise surface
    /// downstream as a bare NaN with no hint of which input produced it.
    /// </summary>
    private static void ValidateFlowingPressure(double flowingPressure)
    {
        if (flowingPressure <= 0)
            throw new ArgumentOutOfRangeException(nameof(flowingPressure), "Flowing pressure must be positive.");
    }
}
