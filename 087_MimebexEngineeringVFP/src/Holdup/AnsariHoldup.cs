using Mimebex.Engineering.VFP.Models;
using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;

namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Ansari mechanistic model for two-phase flow holdup.
/// </summary>
/// <remarks>
/// <para>
/// <b>References:</b>
/// </para>
/// <list type="number">
/// <item>
/// <description>
/// Ansari, A. M., et al. "A comprehensive mechanistic model for upward two-phase flow in wellbores." SPE Production &amp; Facilities, 9(02), 143-151, 1994.
/// </description>
/// </item>
/// <item>
/// <description>
/// Shoham, O. "Mechanistic modeling of gas-liquid two-phase flow in pipes." SPE, 2006.
/// </description>
/// </item>
/// </list>
/// </remarks>
public class AnsariHoldup : ILiquidHoldupCalculator
{
    /// <summary>
    /// Gravitational constant in field units (ft/s²).
    /// </summary>
    private const double Gravity = 32.174; // ft/s²

    /// <summary>
    /// Gravitational constant in SI units (m/s²)
    /// </summary>
    private const double GravitySI = 9.81;  // m/s²

    /// <summary>
    /// Sylvester drift velocity in ft/s
    /// </summary>
    private const double SylvesterDriftFtPerS = 1.3943569553805772;

    /// <summary>
    /// Calculates liquid holdup using the Ansari mechanistic model.
    /// </summary>
    /// <param name="state">Immutable fluid state.</param>
    /// <param name="flow">Flow velocities (superficial, mixture).</param>
    /// <param name="pipe">Pipe geometry (diameter, angle).</param>
    /// <param name="pressure">Mean section pressure.</param>
    /// <returns>Liquid holdup fraction in the range 0.0 to 1.0.</returns>
    /// <exception cref="System.Diagnostics.UnreachableException">Thrown when the flow pattern is unrecognized.</exception>
    public double Calculate(VfpFluidState state, FlowVelocities flow, Pipe pipe, Pressure pressure)
    {
        // Inputs and pattern are recomputed on every call, so Calculate and GetFlowPattern agree
        // for the same state, flow and pipe.
        var inputs = Inputs(state, pipe);
        var pattern = DetermineFlowPattern(flow, inputs);

        var holdup = pattern switch
        {
            AnsariFlowPattern.DispersedBubble => CalculateDispersedBubbleHoldup(flow),
            AnsariFlowPattern.Bubble => CalculateBubbleFlowHoldup(flow, inputs),
            AnsariFlowPattern.Slug => CalculateSlugFlowHoldup(flow, inputs),
            AnsariFlowPattern.Annular => CalculateAnnularFlowHoldup(flow, inputs),
            _ => throw new System.Diagnostics.UnreachableException($"Unknown flow pattern: {pattern}")
        };

        return holdup;
    }

    /// <summary>
    /// Determines the flow pattern for the current field units conditions.
    /// </summary>
    /// <param name="state">Immutable fluid state.</param>
    /// <param name="flow">Flow velocities (superficial, mixture).</param>
    /// <param name="pipe">Pipe geometry (diameter, angle).</param>
    /// <returns>The flow pattern name prefixed with the mechanism, e.g. "Ansari:Slug".</returns>
    public string GetFlowPattern(VfpFluidState state, FlowVelocities flow, Pipe pipe)
    {
        var inputs = Inputs(state, pipe);
        var pattern = DetermineFlowPattern(flow, inputs);

        return $"Ansari:{pattern}";
    }

    /// <summary>
    /// Determines the flow pattern for the current conditions.
    /// </summary>
    /// <param name="flow">Flow velocities (superficial, mixture).</param>
    /// <param name="pipe">Pipe geometry (diameter).</param>
    /// <param name="state">Immutable fluid state.</param>
    /// <returns>A value indicating the flow pattern.</returns>
    public static AnsariFlowPattern DetermineFlowPattern(
        FlowVelocities flow,
        Pipe pipe,
        VfpFluidState state) => DetermineFlowPattern(flow, Inputs(state, pipe));

    /// <summary>
    /// Calculates the minimum bubble diameter (Ansari et al., 1994).
    /// </summary>
    public static double CalculateMinBubbleDiameter(double rhoL, double rhoG, double sigma)
    {
        // Field units only: densities in lb/ft³ and surface tension in lbm/s² with Gravity in
        // ft/s², so the result is compared against a diameter in feet.
        return 19.01 * Math.Sqrt((rhoL - rhoG) * sigma / (rhoL * rhoL * Gravity));
    }

    /// <summary>
    /// Calculates Harmathy rise velocity for bubbles.
    /// </summary>
    public static double CalculateHarmathyBubbleRiseVelocity(double rhoL, double rhoG, double sigma)
    {
        return 1.53 * Math.Pow(Gravity * sigma * (rhoL - rhoG) / (rhoL * rhoL), 0.25);
    }

    /// <summary>
    /// Calculates the annular flow transition velocity.
    /// </summary>
    public static double CalculateAnnularTransitionVelocity(double rhoL, double rhoG, double sigma)
    {
        return 3.1 * Math.Pow(Gravity * sigma * (rhoL - rhoG) / (rhoG * rhoG), 0.25);
    }

    /// <summary>
    /// Converts the model's caller-facing inputs (internal field units) to the shared mechanism-inputs record.
    /// </summary>
    /// <param name="state">The immutable fluid state.</param>
    /// <param name="pipe">The pipe geometry record.</param>
    /// <returns>The mechanism inputs in the holdup namespace's internal field units.</returns>
    internal static AnsariInputs Inputs(VfpFluidState state, Pipe pipe) =>
        new(
            pipe.InnerDiameter.Feet,
            pipe.Angle.Radians,
            state.LiquidDensity.LbPerFt3,
            state.GasDensity.LbPerFt3,
            state.LiquidViscosity.CP,
            state.GasViscosity.CP,
            state.SurfaceTension.LbmPerS2);

    /// <summary>
    /// Converts the VFP table-build caller's table-column inputs (oilfield units) to the shared mechanism-inputs record.
    /// </summary>
    /// <param name="conditions">The table-column conditions record.</param>
    /// <returns>The mechanism inputs in the holdup namespace's internal field units.</returns>
    internal static AnsariInputs Inputs(FlowConditions conditions) =>
        new(
            FieldUnitConversions.LengthFeet(conditions.DiameterFeet),
            FieldUnitConversions.AngleRadians(conditions.AngleDegrees),
            FieldUnitConversions.DensityLbPerFt3(conditions.LiquidDensityLbPerFt3),
            FieldUnitConversions.DensityLbPerFt3(conditions.GasDensityLbPerFt3),
            conditions.LiquidViscosityCP,
            conditions.GasViscosityCP,
            FieldUnitConversions.SurfaceTensionLbmPerS2(conditions.SurfaceTensionDynesPerCm));

    /// <summary>
    /// Determines the flow pattern using field units parameters.
    /// </summary>
    internal static AnsariFlowPattern DetermineFlowPattern(
        FlowVelocities flow,
        AnsariInputs inputs)
    {
        double vSG = flow.GasFtPerS;
        double vSL = flow.LiquidFtPerS;
        double D = inputs.DiameterFeet;
        double theta = inputs.AngleRadians;
        double rhoL = inputs.LiquidDensityLbPerFt3;
        double rhoG = inputs.GasDensityLbPerFt3;
        double sigma = inputs.SurfaceTensionLbmPerS2;

        // 1. Annular transition - always check first (Barnea 1987)
        // Ansari Eq. for annular transition
        double vTA = CalculateAnnularTransitionVelocity(rhoL, rhoG, sigma);
        // Annular wins over every other pattern when vSG exceeds vTA and the liquid input fraction
        // is at most 0.12. Above 0.12 the later checks decide, however high the gas rate.
        if (vSG > vTA && !CheckBarneaFilmCriteria(flow)) return AnsariFlowPattern.Annular;

        // 2. Check for small diameter (Slug only - Eq. 9)
        double minDiameter = CalculateMinBubbleDiameter(rhoL, rhoG, sigma);
        // Below the minimum bubble diameter the bubble and dispersed-bubble checks are skipped,
        // whatever the velocities.
        if (D < minDiameter) return AnsariFlowPattern.Slug;

        // 3. Bubble/Slug transition (Eq. 12)
        double harmathyVelocity = CalculateHarmathyBubbleRiseVelocity(rhoL, rhoG, sigma);
        double sinTheta = Math.Sin(theta);
        // sin θ scales the Harmathy term, so at θ = 0 only 0.333·vSL remains, and any vSG at or
        // above that moves past the bubble branch.
        double transitionVelocity = 0.25 * harmathyVelocity * sinTheta + 0.333 * vSL;

        if (vSG < transitionVelocity)
        {
            // Within the bubble region the dispersed-bubble test takes precedence over plain
            // bubble.
            if (CheckDispersedBubbleTransition(flow, inputs)) return AnsariFlowPattern.DispersedBubble;
            return AnsariFlowPattern.Bubble;
        }

        // 4. Dispersed Bubble transition (Eq. 19)
        if (vSG < 3.17 * vSL)
        {
            // When this test fails the pattern falls through to slug, never to bubble.
            if (CheckDispersedBubbleTransition(flow, inputs)) return AnsariFlowPattern.DispersedBubble;
        }

        return AnsariFlowPattern.Slug;
    }

    /// <summary>
    /// Checks Barnea's film criterion on the liquid input fraction.
    /// </summary>
    private static bool CheckBarneaFilmCriteria(FlowVelocities flow) => flow.LiquidInputFraction > 0.12;

    /// <summary>
    /// Checks the dispersed bubble transition criteria for high-velocity flow.
    /// </summary>
    private static bool CheckDispersedBubbleTransition(FlowVelocities flow, AnsariInputs inputs)
    {
        double vSG = flow.GasFtPerS;
        double vm = flow.MixtureFtPerS;
        double dia = inputs.DiameterFeet;
        double rhoL = inputs.LiquidDensityLbPerFt3;
        double rhoG = inputs.GasDensityLbPerFt3;
        double sigma = inputs.SurfaceTensionLbmPerS2;

        // No-slip gas fraction: vSG 3 and vm 4 ft/s give 0.75, so rhoM = 0.25·rhoL + 0.75·rhoG. If
        // both are zero this is NaN, the final comparison is then false, and the flow is not
        // dispersed.
        double lambdaG_in_situ = vSG / vm;
        double rhoM = rhoL * (1.0 - lambdaG_in_situ) + rhoG * lambdaG_in_situ;

        double ReM = 1488.0 * rhoM * vm * dia / inputs.LiquidViscosityCP;
        // nu tends to 0.0056 as ReM grows; ReM = 1 gives 0.5056.
        double nu = 0.0056 + 0.5 * Math.Pow(ReM, -0.32);

        double a = Math.Pow((0.4 * sigma) / ((rhoL - rhoG) * Gravity), 0.5);
        double numerator = 2.0 * a * Math.Pow(rhoL / sigma, 0.6) * Math.Pow(nu / (2.0 * dia), 0.4) * Math.Pow(vm, 1.2);
        double denominator = 0.725 + 4.15 * Math.Sqrt(lambdaG_in_situ);

        // Equality counts as dispersed.
        return numerator >= denominator;
    }

    /// <summary>
    /// Calculates dispersed bubble flow holdup.
    /// </summary>
    private static double CalculateDispersedBubbleHoldup(FlowVelocities flow) => flow.LiquidInputFraction;

    /// <summary>
    /// Calculates bubble flow holdup by solving the Ansari Eq. 14 holdup function (Harmathy distribution parameter f₀ = 1.2).
    /// </summary>
    private static double CalculateBubbleFlowHoldup(FlowVelocities flow, AnsariInputs inputs)
    {
        double vSG = flow.GasFtPerS;
        double vm = flow.MixtureFtPerS;
        double rhoL = inputs.LiquidDensityLbPerFt3;
        double rhoG = inputs.GasDensityLbPerFt3;
        double sigma = inputs.SurfaceTensionLbmPerS2;
        // Same expression as CalculateHarmathyBubbleRiseVelocity and the Taylor bubble velocity in
        // SolveSlugUnit; a change to one copy does not reach the others.
        double harmathyVelocity = 1.53 * Math.Pow(Gravity * sigma * (rhoL - rhoG) / (rhoL * rhoL), 0.25);
        double HL;
        var function = new BubbleHoldupFunction(vSG, vm, harmathyVelocity);
        // Newton starts at the no-slip liquid fraction and is bounded to [0.01, 0.99]. At divides
        // by 1 − hl, so hl must stay below 1.
        var hlResult = Mimebex.Numerics.RootFinding.Solver.FindRootNewton(function.At, function.DerivativeAt,
            flow.LiquidInputFraction, 0.01d, 0.99d);
        HL = hlResult.Value;
        // The result lies between the liquid input fraction and 1; a root below the no-slip
        // fraction is raised to it.
        return Math.Max(flow.LiquidInputFraction, Math.Min(1.0, HL));
    }

    /// <summary>
    /// Calculates slug flow holdup using the Ansari et al. (1994) unit cell model.
    /// </summary>
    /// <remarks>
    /// Combines the slug-unit solution into the liquid holdup
    /// <c>HL = (1 − β) · HLLS</c>, capped at one.
    /// </remarks>
    private static double CalculateSlugFlowHoldup(FlowVelocities flow, AnsariInputs inputs)
    {
        AnsariSlugUnit unit = SolveSlugUnit(flow, inputs);
        // Example: Beta 0.2 and HLLS 0.9 give 0.8 · 0.9 = 0.72.
        double HL = Math.Min(1.0, (1.0 - unit.Beta) * unit.HLLS);
        return HL;
    }

    /// <summary>
    /// Calculates annular flow holdup using the Ansari et al. (1994) model.
    /// </summary>
    /// <remarks>
    /// Combines the wall-film fraction with the entrained droplet fraction,
    /// never returning less than the liquid input fraction.
    /// </remarks>
    private static double CalculateAnnularFlowHoldup(FlowVelocities flow, AnsariInputs inputs)
    {
        double vG = flow.GasFtPerS;
        double vL = flow.LiquidFtPerS;
        double rhoL = inputs.LiquidDensityLbPerFt3;
        double rhoG = inputs.GasDensityLbPerFt3;
        double sigma = inputs.SurfaceTensionLbmPerS2;
        double muG = inputs.GasViscosityCP;

        double ReG = 10000.0 * vG * (muG / 1488.0) / sigma * Math.Sqrt(rhoG / rhoL);
        // There is no entrainment until ReG passes 1.5; beyond that C rises towards 1. ReG 9.5
        // gives 1 − e⁻¹ ≈ 0.63.
        double C = 1.0 - Math.Exp(-0.125 * Math.Max(0.0, ReG - 1.5));
        C = Math.Max(0.0, Math.Min(1.0, C));

        // In-situ droplet fraction
        double droplet_in_situ = C * vL / (C * vL + vG);

        // Mixture velocity
        double vC = vG + vL;

        // Bounded to [0.02, 0.2]. Example: vL 1 and vC 25 ft/s give 0.1 · √0.04 = 0.02, the lower
        // bound.
        double vf = Math.Min(0.2, Math.Max(0.02, 0.1 * Math.Sqrt(vL / vC)));

        // In-situ film holdup
        double term1 = 4.0 * vf * (1.0 - vf);
        // term1 + term2 = 1, so film_in_situ runs from term1 to 1 as the droplet fraction goes
        // from 0 to 1. With vf 0.1, term1 is 0.36 and term2 is 0.64.
        double term2 = Math.Pow(1.0 - 2.0 * vf, 2);
        double film_in_situ = term1 + droplet_in_situ * term2;

        double HL = film_in_situ;
        // The liquid input fraction is a floor here as in bubble flow.
        return Math.Max(flow.LiquidInputFraction, Math.Min(1.0, HL));
    }

    /// <summary>
    /// Solves the Ansari slug-unit balance in field units, returning the
    /// full set of intermediate quantities (Eqs. 22, 23, 27, 28, 29).
    /// </summary>
    public static AnsariSlugUnit SolveSlugUnit(
        FlowVelocities flow,
        VfpFluidState state,
        Pipe pipe) =>
        SolveSlugUnit(flow, Inputs(state, pipe));

    /// <summary>
    /// Inputs must already be in the field units of AnsariInputs; the public overload converts them
    /// from the state and pipe.
    /// </summary>
    internal static AnsariSlugUnit SolveSlugUnit(FlowVelocities flow, AnsariInputs inputs)
    {
        double vSG = flow.GasFtPerS;
        double vSL = flow.LiquidFtPerS;
        double vM = flow.MixtureFtPerS;
        double D = inputs.DiameterFeet;
        double rhoL = inputs.LiquidDensityLbPerFt3;
        double rhoG = inputs.GasDensityLbPerFt3;
        double sigma = inputs.SurfaceTensionLbmPerS2;

        // Eq. 22: Slug mixture velocity
        double slugVelocity = 1.2 * vM + 0.35 * Math.Sqrt(Gravity * D * (rhoL - rhoG) / rhoL);

        // Eq. 21: Liquid holdup in the Taylor bubble region (Sylvester et al.)
        double taylorHoldup = vSG / (SylvesterDriftFtPerS + 2.65 * vM);
        // Capping at 0.52 keeps bubbleHoldup at or above 0.48. That keeps √bubbleHoldup real and
        // the later division by bubbleHoldup away from zero for finite input.
        taylorHoldup = Math.Max(0.0, Math.Min(0.52, taylorHoldup));
        double bubbleHoldup = 1.0 - taylorHoldup;

        // Eq. 16: Taylor bubble rise velocity (Harmathy)
        double taylorBubbleVelocity = 1.53 * Math.Pow(Gravity * sigma * (rhoL - rhoG) / (rhoL * rhoL), 0.25);

        // Eq. 25: Stable bubble velocity
        double bubbleVelocity = 1.2 * vM + taylorBubbleVelocity * Math.Sqrt(bubbleHoldup);

        // Eq. 26: Average unit-cell velocity
        double avgCellVelocity = taylorHoldup * (slugVelocity - bubbleVelocity) + vM;

        // Eq. 27: Film holdup (root of binomial)
        double HLtb = SolveForHLTB(D, slugVelocity, avgCellVelocity);
        double HLLS = 1.0 - HLtb;

        // Eq. 15: Liquid-film velocity under bubble
        double filmVelocity = 9.916 * Math.Sqrt(Gravity * D * (1.0 - Math.Sqrt(HLLS)));

        // Eq. 29: Slip velocity in slug
        double slugSlipVelocity = slugVelocity - (slugVelocity + filmVelocity) * HLtb / bubbleHoldup;

        // Eq. 28: Slug liquid holdup
        double denom = slugSlipVelocity * bubbleHoldup + filmVelocity * HLtb;
        // raw goes below zero when vSL exceeds slugSlipVelocity · bubbleHoldup with a positive
        // denom; the next line clamps it into [0, 1].
        double raw = (slugSlipVelocity * bubbleHoldup - vSL) / denom;
        double slugHoldup = Math.Max(0.0, Math.Min(1.0, raw));

        // Field names do not follow the locals. HgLS takes the Taylor term, VLTB the film velocity
        // and Beta the clamped slug holdup.
        return new AnsariSlugUnit(
            VTB: slugVelocity,
            HgLS: taylorHoldup,
            HLLS: bubbleHoldup,
            VgLS: bubbleVelocity,
            HLTB: HLtb,
            VLTB: filmVelocity,
            VLLS: slugSlipVelocity,
            Beta: slugHoldup);
    }

    /// <summary>
    /// Solves Eq. 27 for the film holdup under the Taylor bubble:
    /// c · √(1 − √(1 − HLtb)) · HLtb − VTB · (1 − HLtb) + Abar = 0.
    /// </summary>
    private static double SolveForHLTB(double d, double vTB, double Abar)
    {
        // coeff · √(gD) must match the 9.916 · √(g·D·…) prefactor of the film velocity in
        // SolveSlugUnit.
        double sqrtgD = Math.Sqrt(Gravity * d);
        const double coeff = 9.916;
        var function = new TaylorBubbleHoldupFunction(coeff * sqrtgD, vTB, Abar);
        // Starts at 0.15. The bounds keep hltb off 0 and 1, where the derivative's sqrtTerm is
        // zero.
        var hltbResult = Mimebex.Numerics.RootFinding.Solver.FindRootNewton(function.At, function.DerivativeAt,
            0.15d, 0.01d, 0.99d);
        return hltbResult.Value;
    }

    /// <summary>
    /// Ansari bubble-flow holdup function (Eq. 14) and its derivative with respect to hl.
    /// </summary>
    private readonly struct BubbleHoldupFunction
    {
        private readonly double _vSg;
        private readonly double _vm;
        private readonly double _vsBase;

        internal BubbleHoldupFunction(double vSg, double vm, double vsBase)
        {
            _vSg = vSg;
            _vm = vm;
            _vsBase = vsBase;
        }

        public double At(double hl) => _vSg / (1.0 - hl) - 1.2 * _vm - _vsBase * Math.Sqrt(hl);

        public double DerivativeAt(double hl) => _vSg / ((1.0 - hl) * (1.0 - hl)) - _vsBase / (2.0 * Math.Sqrt(hl));
    }

    /// <summary>
    /// Slug-region Taylor bubble film holdup equation (Eq. 27) and its derivative.
    /// </summary>
    private readonly struct TaylorBubbleHoldupFunction
    {
        private readonly double _coeff;
        private readonly double _vTB;
        private readonly double _Abar;

        internal TaylorBubbleHoldupFunction(double coeff, double vTB, double Abar)
        {
            _coeff = coeff;
            _vTB = vTB;
            _Abar = Abar;
        }

        public double At(double hltb)
        {
            // sqrtHLTB holds √(1 − √(1 − hltb)), not √hltb.
            double sqrtHLTB = Math.Sqrt(1.0 - Math.Sqrt(1.0 - hltb));
            return _coeff * sqrtHLTB * hltb - _vTB * (1.0 - hltb) + _Abar;
        }

        public double DerivativeAt(double hltb)
        {
            double sqrtHLTB = Math.Sqrt(1.0 - Math.Sqrt(1.0 - hltb));
            // Equals sqrtHLTB · √(1 − hltb) from the chain rule, and is zero at hltb = 0 and hltb
            // = 1.
            double sqrtTerm = Math.Sqrt((1.0 - hltb) * (1.0 - Math.Sqrt(1.0 - hltb)));
            return _vTB + _coeff * (sqrtHLTB + hltb / (4.0 * sqrtTerm));
        }
    }
    /// <summary>
    /// Mechanism-inputs record for the Ansari holdup model, in the holdup namespace's internal field units.
    /// </summary>
    /// <param name="DiameterFeet">The pipe's inner diameter in feet.</param>
    /// <param name="AngleRadians">The pipe's inclination above horizontal, in radians.</param>
    /// <param name="LiquidDensityLbPerFt3">The liquid phase's density in lb/ft³.</param>
    /// <param name="GasDensityLbPerFt3">The gas phase's density in lb/ft³.</param>
    /// <param name="LiquidViscosityCP">The liquid phase's viscosity in centipoise.</param>
    /// <param name="GasViscosityCP">The gas phase's viscosity in centipoise.</param>
    /// <param name="SurfaceTensionLbmPerS2">The gas–liquid surface tension in lbm/s².</param>
    internal readonly record struct AnsariInputs(
        double DiameterFeet,
        double AngleRadians,
        double LiquidDensityLbPerFt3,
        double GasDensityLbPerFt3,
        double LiquidViscosityCP,
        double GasViscosityCP,
        double SurfaceTensionLbmPerS2);
}
