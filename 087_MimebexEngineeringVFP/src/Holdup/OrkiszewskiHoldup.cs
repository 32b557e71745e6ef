using System.Diagnostics;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Numerics.RootFinding;

namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Orkiszewski liquid holdup and flow-pattern correlation built on Duns and Ros
/// transition boundaries for bubble, slug, transition, and mist flow.
/// </summary>
public class OrkiszewskiHoldup : ILiquidHoldupCalculator
{
    /// <summary>
    /// Used only by the bubble-flow holdup, in ft/s. The slug path solves its own rise velocity
    /// through CalculateBubbleRiseVelocity.
    /// </summary>
    private const double TerminalBubbleVelocity = 0.8;   // default terminal velocity for small bubbles
    private const double GravityFtPerS2 = 32.174;        // ft/s²

    /// <summary>
    /// True for water-continuous liquid, false for oil-continuous.
    /// Default is false (oil-continuous).
    /// </summary>
    public bool IsWaterContinuous { get; set; } = false;

    /// <summary>
    /// Shared by all instances. Transition and mist holdup are handed to it unchanged, together
    /// with the pressure.
    /// </summary>
    private static readonly DunsAndRosHoldup DunsAndRos = new DunsAndRosHoldup();

    public OrkiszewskiHoldup()
    {
    }

    public OrkiszewskiHoldup(bool isWaterContinuous)
    {
        // Only selects between the Eq 34 and Eq 35 C0 branches. Pattern selection and bubble
        // holdup do not read it.
        IsWaterContinuous = isWaterContinuous;
    }

    /// <summary>
    /// Calculates in-situ liquid holdup using the segmented Orkiszewski method.
    /// Automatically identifies flow pattern and applies appropriate model.
    /// </summary>
    /// <param name="state">Current fluid state (densities, viscosity)</param>
    /// <param name="flow">Actual velocities</param>
    /// <param name="pipe">Pipe geometry</param>
    /// <param name="pressure">Flowing pressure (for transition/mist flow)</param>
    /// <returns>Liquid holdup as fraction (0-1)</returns>
    public double Calculate(VfpFluidState state, FlowVelocities flow, Pipe pipe, Pressure? pressure)
    {
        // Inputs are captured once, so pattern selection and slug holdup see the same scalars.
        var inputs = Inputs(state, pipe);
        var pattern = DetermineFlowPattern(flow, inputs);

        // Only transition and mist use pressure. Bubble and slug holdup ignore it.
        return pattern switch
        {
            OrkiszewskiFlowPattern.Bubble => CalculateBubbleFlowHoldup(flow),
            OrkiszewskiFlowPattern.Slug => CalculateSlugFlowHoldup(flow, inputs),
            OrkiszewskiFlowPattern.Transition or OrkiszewskiFlowPattern.Mist => DunsAndRos.Calculate(state, flow, pipe, pressure),
            _ => throw new UnreachableException($"Unknown flow pattern: {pattern}")
        };
    }

    /// <summary>
    /// Gets the flow pattern name for debugging/logging
    /// </summary>
    public string GetFlowPattern(VfpFluidState state, FlowVelocities flow, Pipe pipe)
    {
        // Pressure is not an input here, because the pattern depends only on velocities and fluid
        // properties.
        var pattern = DetermineFlowPattern(flow, pipe, state);
        return $"Orkiszewski:{pattern}";
    }

    /// <summary>
    /// Determines the flow pattern using Orkiszewski's boundaries.
    /// Similar to Duns and Ros but uses different boundaries.
    /// </summary>
    public static OrkiszewskiFlowPattern DetermineFlowPattern(FlowVelocities flow, Pipe pipe, VfpFluidState state)
        => DetermineFlowPattern(flow, Inputs(state, pipe));

    /// <summary>
    /// Immutable scalar inputs needed by the Orkiszewski holdup calculator.
    /// This keeps pressure-drop traversal models independent of mutable fluid-state objects.
    /// </summary>
    internal readonly record struct OrkiszewskiInputs(
        double DiameterFeet,
        double LiquidDensityLbPerFt3,
        double GasDensityLbPerFt3,
        double LiquidViscosityCP,
        double SurfaceTensionDynesPerCm);

    /// <summary>
    /// Field units: ft, lb/ft³, cP and dynes/cm. Every constant downstream assumes them.
    /// </summary>
    internal static OrkiszewskiInputs Inputs(VfpFluidState state, Pipe pipe)
        => new(pipe.InnerDiameter.Feet,
            state.LiquidDensity.LbPerFt3,
            state.GasDensity.LbPerFt3,
            state.LiquidViscosity.CP,
            state.SurfaceTension.DynesPerCm);

    /// <summary>
    /// Produces the same field-unit record as the state overload, so both entry points classify
    /// equal data identically.
    /// </summary>
    internal static OrkiszewskiInputs Inputs(FlowConditions conditions)
        => new(FieldUnitConversions.LengthFeet(conditions.DiameterFeet),
            FieldUnitConversions.DensityLbPerFt3(conditions.LiquidDensityLbPerFt3),
            FieldUnitConversions.DensityLbPerFt3(conditions.GasDensityLbPerFt3),
            conditions.LiquidViscosityCP,
            conditions.SurfaceTensionDynesPerCm);

    /// <summary>
    /// Bubble is tested first against Orkiszewski's own L1. Duns and Ros boundaries only split
    /// slug, transition and mist above it.
    /// </summary>
    internal static OrkiszewskiFlowPattern DetermineFlowPattern(FlowVelocities flow, OrkiszewskiInputs inputs)
    {
        double vm = flow.MixtureFtPerS;
        double d = inputs.DiameterFeet;
        double gasLiquidInputRatio = flow.GasInputFraction;  // λg

        // Orkiszewski's L1 boundary (bubble/slug)
        // L1 = 1.071 - 0.2218 * Vm² / d, not less than 0.13
        double l1 = 1.071 - 0.2218 * vm * vm / d;
        // Example: vm = 10 ft/s and d = 0.2 ft give 1.071 − 110.9 < 0, so the 0.13 floor applies.
        // With vm = 1 ft/s and d = 0.5 ft, L1 = 0.627.
        l1 = Math.Max(l1, 0.13);

        // A gas fraction exactly equal to L1 counts as bubble.
        if (gasLiquidInputRatio <= l1)
            return OrkiszewskiFlowPattern.Bubble;

        // For higher gas rates, use Duns and Ros boundaries
        double vsl = flow.LiquidFtPerS;
        double vsg = flow.GasFtPerS;
        double rhoL = inputs.LiquidDensityLbPerFt3;
        double sigmaDynesPerCm = inputs.SurfaceTensionDynesPerCm;

        double nvl = DunsAndRosHoldup.CalculateLiquidVelocityNumber(vsl, rhoL, sigmaDynesPerCm);
        double nvg = DunsAndRosHoldup.CalculateGasVelocityNumber(vsg, rhoL, sigmaDynesPerCm);
        double nd = DunsAndRosHoldup.CalculateDiameterNumber(d, rhoL, sigmaDynesPerCm);

        // Duns and Ros boundaries (which Orkiszewski adopted for slug onward)
        var (_, slugBoundary, mistBoundary) = DunsAndRosHoldup.GetFlowPatternBoundaries(nvl, nd);

        // Comparisons are strict, so a value exactly on a boundary goes to the next pattern up.
        if (nvg < slugBoundary)
            return OrkiszewskiFlowPattern.Slug;
        if (nvg < mistBoundary)
            return OrkiszewskiFlowPattern.Transition;

        return OrkiszewskiFlowPattern.Mist;
    }

    /// <summary>
    /// Calculates holdup for bubble flow using drift flux model.
    /// </summary>
    private static double CalculateBubbleFlowHoldup(FlowVelocities flow)
    {
        double vm = flow.MixtureFtPerS;
        double vsg = flow.GasFtPerS;
        double vb = TerminalBubbleVelocity;

        // Bubble flow holdup
        // Solve quadratic equation for slip
        double ratio = vm / vb;
        // Example: vm = 2, vsg = 0.5 and vb = 0.8 give ratio 2.5 and discriminant 12.25 − 2.5 =
        // 9.75. Then hL = 1 − 0.5·(3.5 − 3.12) ≈ 0.81.
        double discriminant = (1.0 + ratio) * (1.0 + ratio) - 4.0 * vsg / vb;

        // With no real root, no-slip holdup is returned instead of NaN.
        if (discriminant < 0)
            return flow.LiquidInputFraction;

        // Holdup from drift flux
        double hL = 1.0 - 0.5 * (1.0 + ratio - Math.Sqrt(discriminant));

        // Clamped to [0, 1].
        return Math.Max(0.0, Math.Min(1.0, hL));
    }

    /// <summary>
    /// Iteratively solves for bubble rise velocity using Harmathy terminal velocity
    /// with Reynolds number dependent coefficient (Orkiszewski 1967)
    /// </summary>
    public static double CalculateBubbleRiseVelocity(
        double d, double rhoL, double muL, double vm)
    {
        // Calculate Reynolds number (English units)
        double nReL = 1488 * rhoL * vm * d / muL;
        // g·D in ft²/s². Every branch of the iteration returns a multiple of its square root or a
        // correction of one.
        double sqrtGD = Math.Sqrt(GravityFtPerS2 * d);

        // Define function for fixed-point iteration: Vb = C * sqrt(g*D)
        // where C depends on Reynolds number
        var vbFunc = new BubbleRiseFunction(rhoL, d, muL, sqrtGD, nReL);

        // Solve using MathHelpers
        var result = Helpers.MathHelpers.Convergence(
            initial: 0.5 * sqrtGD,  // Initial guess
            improveFunc: vbFunc.At,
            error: 0.001  // Tolerance for convergence
        );

        // Convergence throws when the iteration does not settle within its default 100 iterations,
        // so the slug paths can throw.
        return result;
    }

    /// <summary>
    /// Function object for bubble rise velocity fixed-point iteration
    /// </summary>
    private readonly struct BubbleRiseFunction(double rhoL, double d, double muL, double sqrtGD, double nReL)
    {
        /// <summary>
        /// Only the regime choice depends on the current guess through nReVb. The coefficient
        /// always uses nReL, which is based on the mixture velocity.
        /// </summary>
        public double At(double vb)
        {
            // Calculate Reynolds number for these conditions
            double nReVb = 1488 * rhoL * vb * d / muL;

            // Harmathy's bubble rise coefficient (Orkiszewski 1967)
            if (nReVb <= 3000)
            {
                // Laminar region
                return (0.546 + 8.74e-6 * nReL) * sqrtGD;
            }

            // Reynolds numbers strictly between 3000 and 8000 fall through to the
            // viscosity-corrected form.
            if (nReVb >= 8000)
            {
                // Turbulent region
                return (0.35 + 8.74e-6 * nReL) * sqrtGD;
            }

            // Transitional region with viscosity correction
            // Vb = 0.5 * [C*sqrt(g*D) + sqrt((C*sqrt(g*D))² + 13.59*muL/(rhoL*sqrt(D)))]
            double vbInitial = (0.251 + 8.74e-6 * nReL) * sqrtGD;
            // With positive muL, rhoL and d, the square root exceeds vbInitial, so the corrected
            // value is always larger than vbInitial.
            double vbCorrected = 0.5 * (vbInitial + Math.Sqrt(vbInitial * vbInitial + 13.59 * muL / (rhoL * Math.Sqrt(d))));

            return vbCorrected;
        }
    }

    /// <summary>
    /// Calculates liquid distribution coefficient C0 using Mukherjee & Brill (1976) correlations
    /// </summary>
    private double CalculateLiquidDistributionCoefficient(
        double d, double muL, double vm, double vb, double rhoL, double rhoG, double vsl, double vsg)
    {
        // The branch order is continuity first, then the 10 ft/s velocity split, then a floor. The
        // water branch takes Log10(muL), so muL must be positive. The oil branch uses muL + 1,
        // which stays defined at zero.
        double c0;

        // Separate correlations for water-continuous and oil-continuous (Eqs 34 & 35)
        if (IsWaterContinuous)
        {
            // Eq 35: Water-continuous correlation
            if (vm < 10)
            {
                // Vm < 10 ft/s branch
                c0 = 0.013 * Math.Log10(muL) / Math.Pow(d, 1.38) - 0.681 + 0.232 * Math.Log10(vm) - 0.428 * Math.Log10(d);
            }
            else
            {
                // Vm >= 10 ft/s branch
                c0 = 0.013 * Math.Log10(muL) / Math.Pow(d, 1.38) - 0.287 - 0.162 * Math.Log10(vm) - 0.428 * Math.Log10(d);
            }
        }
        else
        {
            // Eq 34: Oil-continuous correlation
            if (vm < 10)
            {
                // Vm < 10 ft/s branch
                c0 = 0.0127 * Math.Log10(muL + 1) / Math.Pow(d, 1.415) - 0.284 + 0.167 * Math.Log10(vm) + 0.113 * Math.Log10(d);
            }
            else
            {
                // Vm >= 10 ft/s branch
                double temp = 0.01 * Math.Log10(muL + 1) / Math.Pow(d, 1.571) + 0.397 + 0.63 * Math.Log10(d);
                // At vm = 10 ft/s the factor (1 − log10 vm) is zero, so temp drops out. Above 10
                // ft/s the factor is negative.
                c0 = 0.0127 * Math.Log10(muL + 1) / Math.Pow(d, 1.415) - 0.117 + 0.113 * Math.Log10(d) + temp * (1 - Math.Log10(vm));
            }
        }

        // Apply limits for low velocities and adverse density gradients (per Mukherjee & Brill 1976)
        if (vm < 10)
        {
            // Low-velocity cap: C0 cannot be lower than -0.065*Vm
            c0 = Math.Max(c0, -0.065 * vm);
        }
        else
        {
            // Density gradient ratio for adverse segregation cap
            double rhoLS = (rhoL * (vsl + vb) + rhoG * vsg) / (vm + vb);

            // Adverse segregation cap: C0 cannot be lower than the segregation factor
            double segCap = -vb / (vm + vb) * (1 - rhoLS / rhoL);
            // Example: below 10 ft/s with vm = 5, C0 is never below −0.325. At 10 ft/s and above,
            // the floor is segCap instead.
            c0 = Math.Max(c0, segCap);
        }

        return c0;
    }

    /// <summary>
    /// Gets slug flow density slip for StandingsCorrelation mixture density calculation
    /// </summary>
    public double GetSlugFlowSlipDensity(FlowVelocities flow, Pipe pipe, VfpFluidState state)
    {
        return GetSlugFlowSlipDensity(flow, Inputs(state, pipe));
    }

    /// <summary>
    /// Calculates bubble rise velocity for Eötvös correction
    /// </summary>
    public double GetBubbleRiseVelocity(Pipe pipe, VfpFluidState state, FlowVelocities flow)
    {
        return GetBubbleRiseVelocity(Inputs(state, pipe), flow);
    }

    /// <summary>
    /// Calculates liquid distribution coefficient for Eötvös correction
    /// </summary>
    public double GetLiquidDistributionCoefficient(Pipe pipe, VfpFluidState state, FlowVelocities flow)
    {
        // Inputs are built once, so vb and C0 are computed from the same values.
        var inputs = Inputs(state, pipe);
        
        // First calculate bubble rise velocity
        double vb = GetBubbleRiseVelocity(inputs, flow);
        
        // Then calculate distribution coefficient using Mukherjee-Brill correlation
        return GetLiquidDistributionCoefficient(inputs, flow, vb);
    }

    /// <summary>
    /// Same Eq 38 expression as CalculateSlugFlowHoldup. It returns the density itself, without
    /// converting to holdup and without the no-slip fallback.
    /// </summary>
    internal double GetSlugFlowSlipDensity(FlowVelocities flow, OrkiszewskiInputs inputs)
    {
        double vsl = flow.LiquidFtPerS;
        double vsg = flow.GasFtPerS;
        double vm = flow.MixtureFtPerS;

        // Get density and viscosity immutably
        double rhoL = inputs.LiquidDensityLbPerFt3;
        double rhoG = inputs.GasDensityLbPerFt3;
        double muL = inputs.LiquidViscosityCP; // Already in cP
        double d = inputs.DiameterFeet;

        // Eq 27: Bubble velocity (not actual bubble velocity - that's Vm + Vb)
        double vb = CalculateBubbleRiseVelocity(d, rhoL, muL, vm);

        // Eq 34/35: Liquid distribution coefficient c0
        double c0 = CalculateLiquidDistributionCoefficient(
            d: d,
            muL: muL,
            vm: vm,
            vb: vb,
            rhoL: rhoL,
            rhoG: rhoG,
            vsl: vsl,
            vsg: vsg);

        // Eq 38: Slug flow mixture density
        // Per book: rho_s = [rho_l*(V_sl+V_b) + rho_g*V_sg]/(V_m+V_b) + rho_l*c_0
        double rho = (rhoL * (vsl + vb) + rhoG * vsg) / (vm + vb) + rhoL * c0;

        return rho;
    }

    internal double GetBubbleRiseVelocity(OrkiszewskiInputs inputs, FlowVelocities flow)
    {
        return CalculateBubbleRiseVelocity(
            inputs.DiameterFeet,
            inputs.LiquidDensityLbPerFt3,
            inputs.LiquidViscosityCP,
            flow.MixtureFtPerS);
    }

    internal double GetLiquidDistributionCoefficient(OrkiszewskiInputs inputs, FlowVelocities flow, double vb)
    {
        return CalculateLiquidDistributionCoefficient(
            inputs.DiameterFeet,
            inputs.LiquidViscosityCP,
            flow.MixtureFtPerS,
            vb,
            inputs.LiquidDensityLbPerFt3,
            inputs.GasDensityLbPerFt3,
            flow.LiquidFtPerS,
            flow.GasFtPerS);
    }

    /// <summary>
    /// Calculates holdup for slug flow from the slug mixture density
    /// </summary>
    private double CalculateSlugFlowHoldup(FlowVelocities flow, OrkiszewskiInputs inputs)
    {
        double vsl = flow.LiquidFtPerS;
        double vsg = flow.GasFtPerS;
        double vm = flow.MixtureFtPerS;

        // Get density and viscosity immutably
        double rhoL = inputs.LiquidDensityLbPerFt3;
        double rhoG = inputs.GasDensityLbPerFt3;
        double muL = inputs.LiquidViscosityCP; // Already in cP
        double d = inputs.DiameterFeet;

        // Eq 27: Bubble velocity (terminal rise for stagnant fluid)
        double vb = CalculateBubbleRiseVelocity(d, rhoL, muL, vm);

        // Eq 34/35: Liquid distribution coefficient c0
        double c0 = CalculateLiquidDistributionCoefficient(
            d: d,
            muL: muL,
            vm: vm,
            vb: vb,
            rhoL: rhoL,
            rhoG: rhoG,
            vsl: vsl,
            vsg: vsg);

        // Eq 38: Slug flow mixture density
        // Per book: rho_s = (rho_l*(V_sl+V_b) + rho_g*V_sg)/(V_m+V_b) + rho_l*c_0
        double fHL = (rhoL * (vsl + vb) + rhoG * vsg) / (vm + vb) + rhoL * c0;

        // No-slip mixture density
        double rhoNoSlip = rhoL * flow.LiquidInputFraction + rhoG * flow.GasInputFraction;

        // Slug density below the no-slip density: use no-slip holdup
        if (fHL < rhoNoSlip)
        {
            // A slug density below the no-slip density makes this return no-slip holdup.
            return flow.LiquidInputFraction;
        }

        // Check division by zero before calculating holdup
        if (Math.Abs(rhoL - rhoG) < 1e-10)
        {
            return flow.LiquidInputFraction; // Fallback to no-slip if densities are nearly identical
        }

        // Holdup from slug mixture density
        double hL = (fHL - rhoG) / (rhoL - rhoG);

        // Ensure result is in valid range [0, 1]
        return Math.Max(0.0, Math.Min(1.0, hL));
    }

}
