using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Hagedorn-Brown correlation for two-phase vertical flow holdup
/// Reference: MultiflowModelExplained (FINAL) Appendix D; Beggs &amp; Brill (1980)
/// Scope: Low to moderate GOR flow through vertical pipelines
/// </summary>
public class HagedornBrownHoldup : ILiquidHoldupCalculator, IFluidValuesHoldup
{
    // Hagedorn-Brown viscosity correction coefficients (Eq D-7 fit, Appendix D).
    private const double ViscosityNumberLow = 0.002;
    private const double ViscosityNumberHigh = 0.4;
    private const double ViscosityCoefficientLow = 0.0019;     // CL at Nl = 0.002
    private const double ViscosityCoefficientHigh = 0.0115;    // CL at Nl = 0.4

    // Hagedorn-Brown secondary holdup correction (Fig 7 fit, Appendix D).
    private const double SecondaryCorrectionPlateau = 0.01;    // Psi = 1 for X <= 0.01
    private const double SecondaryCorrectionChartEnd = 0.09;   // cubic defined on [0.01, 0.09]

    public double Calculate(
        VfpFluidState state,
        FlowVelocities flow,
        Pipe pipe,
        Pressure pressure)
    {
        // Both interface entry points funnel into one private overload, so the Griffith switch and
        // the clamping apply to each.
        return Calculate(
            state.LiquidDensity.LbPerFt3,
            state.LiquidViscosity.CP,
            state.SurfaceTension.DynesPerCm,
            flow, pipe, pressure);
    }

    Type IFluidValuesHoldup.ImplementedBy => typeof(HagedornBrownHoldup);

    double IFluidValuesHoldup.Calculate(
        in FluidValues fluid,
        FlowVelocities flow,
        Pipe pipe,
        Pressure pressure)
    {
        return Calculate(
            fluid.LiquidDensityLbPerFt3,
            fluid.LiquidViscosityCP,
            fluid.SurfaceTensionDynesPerCm,
            flow, pipe, pressure);
    }

    private static double Calculate(
        double liquidDensityLbPerFt3,
        double liquidViscosityCP,
        double surfaceTensionDynesPerCm,
        FlowVelocities flow,
        Pipe pipe,
        Pressure pressure)
    {
        // Within the Griffith bubble-flow boundary the Griffith correlation is used.
        if (GriffithBubbleHoldup.IsBubbleFlow(flow, pipe.InnerDiameter))
        {
            // The Griffith result is returned as is, without the input-fraction floor that
            // CalculateHoldup applies. GetFlowPattern uses the same test and must stay in step
            // with it.
            return GriffithBubbleHoldup.CalculateHoldup(flow.MixtureFtPerS, flow.GasFtPerS);
        }

        return CalculateHoldup(
            liquidDensityLbPerFt3: liquidDensityLbPerFt3,
            liquidViscosityCP: liquidViscosityCP,
            surfaceTensionDynesPerCm: surfaceTensionDynesPerCm,
            pressurePsi: pressure.Psi,
            liquidVelocityFtPerS: FieldUnitConversions.VelocityFtPerS(flow.LiquidFtPerS),
            gasVelocityFtPerS: FieldUnitConversions.VelocityFtPerS(flow.GasFtPerS),
            diameterFeet: pipe.InnerDiameter.Feet,
            liquidInputFraction: flow.LiquidInputFraction);
    }

    public string GetFlowPattern(VfpFluidState state, FlowVelocities flow, Pipe pipe)
        => GriffithBubbleHoldup.IsBubbleFlow(flow, pipe.InnerDiameter)
        ? "HagedornBrown:Bubble"
        : "HagedornBrown:Universal"; // Universal is when HagedornBrownHoldup is used instead of GriffithBubbleHoldup

    /// <summary>
    /// Calculates holdup using the Hagedorn-Brown correlation
    /// </summary>
    /// <param name="liquidDensity">Liquid density</param>
    /// <param name="liquidViscosity">Liquid viscosity</param>
    /// <param name="surfaceTension">Surface tension</param>
    /// <param name="pressure">Pressure</param>
    /// <param name="liquidVelocity">Superficial liquid velocity</param>
    /// <param name="gasVelocity">Superficial gas velocity</param>
    /// <param name="diameter">Pipe internal diameter</param>
    /// <param name="liquidInputFraction">Liquid input holdup fraction</param>
    /// <returns>Liquid holdup fraction (dimensionless)</returns>
    public static double CalculateHoldup(
        Density liquidDensity,
        Viscosity liquidViscosity,
        InterfacialTension surfaceTension,
        Pressure pressure,
        Velocity liquidVelocity,
        Velocity gasVelocity,
        Length diameter,
        double liquidInputFraction)
        => CalculateHoldup(
            liquidDensityLbPerFt3: liquidDensity.LbPerFt3,
            liquidViscosityCP: liquidViscosity.CP,
            surfaceTensionDynesPerCm: surfaceTension.DynesPerCm,
            pressurePsi: pressure.Psi,
            liquidVelocityFtPerS: liquidVelocity.FtPerS,
            gasVelocityFtPerS: gasVelocity.FtPerS,
            diameterFeet: diameter.Feet,
            liquidInputFraction: liquidInputFraction);

    private static double CalculateHoldup(
        double liquidDensityLbPerFt3,
        double liquidViscosityCP,
        double surfaceTensionDynesPerCm,
        double pressurePsi,
        double liquidVelocityFtPerS,
        double gasVelocityFtPerS,
        double diameterFeet,
        double liquidInputFraction)
    {
        // Dimensionless numbers (field units)
        var sigmaTimesDenseAPowerB = liquidDensityLbPerFt3 / surfaceTensionDynesPerCm;
        // These factors match the velocity, diameter and viscosity number factors in
        // DunsAndRosHoldup.
        const double velocityNumbers = 1.938;
        const double diameterNumber = 120.872;
        const double liquidViscosityNumber = 0.15726;
        const double atmosphericPressurePsi = 14.7;

        // The ratio above holds ρL/σ. Its fourth root scales both velocity numbers, and its square
        // root scales the diameter number.
        var sigmaTimesDenseAPowerB4 = System.Math.Pow(sigmaTimesDenseAPowerB, 0.25);

        // Liquid velocity number (Nlv)
        double Nlv = velocityNumbers * liquidVelocityFtPerS * sigmaTimesDenseAPowerB4;

        // Gas velocity number (Ngv)
        double Ngv = velocityNumbers * gasVelocityFtPerS * sigmaTimesDenseAPowerB4;

        // Pipe diameter number (Nd)
        double Nd = diameterNumber * diameterFeet * System.Math.Sqrt(sigmaTimesDenseAPowerB);

        // Liquid viscosity number (Nl)
        double Nl = liquidViscosityNumber * liquidViscosityCP * System.Math.Pow(1.0 / (liquidDensityLbPerFt3 * System.Math.Pow(surfaceTensionDynesPerCm, 3)), 0.25);

        // Calculate ψ factor for calculating holdup using viscosity coefficient
        double cL = LiquidViscosityCoefficient(Nl);
        // Pressure enters as (p/14.7)^0.1. At 1000 psi that factor is about 1.525.
        var ψ = Nlv * System.Math.Pow(pressurePsi, 0.1) * cL / (System.Math.Pow(Ngv, 0.575) * System.Math.Pow(atmosphericPressurePsi, 0.1) * Nd);

        // Primary correction factor ψ -- Eq D-1:
        //   ψ = [(0.0047 + 1123.32·ψ + 729489.64·ψ²) / (1 + 1097.1566·ψ + 722153.97·ψ²)]^0.5
        // Coefficients transcribed from Multiflow Appendix D.
        double primary = System.Math.Sqrt((0.0047 + 1123.32 * ψ + 729489.64 * ψ * ψ) / (1.0 + 1097.1566 * ψ + 722153.97 * ψ * ψ));

        // Secondary holdup correction Psi as function of X = Ngv * Nl^0.38 / Nd^2.14 (Multiflow Fig 7).
        // For abscissa X <= 0.01 the correction is unity.
        double X = Ngv * System.Math.Pow(Nl, 0.38) / System.Math.Pow(Nd, 2.14);
        // The abscissa grows with gas velocity and viscosity and shrinks steeply with pipe size,
        // through the power of 2.14.
        double secondary = SecondaryCorrection(X);

        // Final liquid holdup with floor at the input holdup and ceiling at unity.
        double HL = primary * secondary;

        // The floor means the result is never below the no-slip fraction. For example, primary 0.3
        // × secondary 1.2 = 0.36 with an input fraction of 0.4 returns 0.4.
        return System.Math.Max(liquidInputFraction, System.Math.Min(1.0, HL));
    }

    // Eq D-7 (conclusion of Appendix D)
    internal static double LiquidViscosityCoefficient(double liquidViscosityNumber)
    {
        // Below 0.002 and above 0.4 the coefficient is held at the chart values, and the rational
        // fit is used only in between.
        if (liquidViscosityNumber <= ViscosityNumberLow)
        {
            return ViscosityCoefficientLow;
        }
        else if (liquidViscosityNumber >= ViscosityNumberHigh)
        {
            return ViscosityCoefficientHigh;
        }
        else
        {
            double X = liquidViscosityNumber;
            double X2 = X * X;
            double X3 = X2 * X;
            return (ViscosityCoefficientLow + 0.0322 * X - 0.6642 * X2 + 4.9951 * X3) / (1.0 - 10.0147 * X + 33.8696 * X2 + 277.2817 * X3);
        }
    }

    private static double SecondaryCorrection(double abscissa)
    {
        // For abscissa values at or below 0.01 the correction is exactly 1. The fit gives about
        // 1.001 there, so the step is negligible.
        if (abscissa <= SecondaryCorrectionPlateau)
        {
            return 1.0;
        }
        // Values past the chart end are held at 0.09, which fixes the correction at about 1.83.
        double x = System.Math.Min(abscissa, SecondaryCorrectionChartEnd);
        double x2 = x * x;
        double x3 = x2 * x;
        return (1.0886 - 69.9473 * x + 2334.3497 * x2 - 12896.683 * x3) / (1.0 - 53.4401 * x + 1517.9369 * x2 - 8419.8115 * x3);
    }
}
