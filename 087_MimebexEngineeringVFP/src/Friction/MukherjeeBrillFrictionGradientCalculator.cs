using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Holdup;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Numerics.RootFinding;

namespace Mimebex.Engineering.VFP.Friction
{
    /// <summary>
    /// The friction pressure gradient for the Mukherjee and Brill model.
    ///
    /// For the three distributed-flow patterns this is the standard Fanning calculation with the
    /// pattern's own mixture friction factor.
    ///
    /// For stratified flow it is Eq. 4.144: the wall shear of each phase is taken separately, at
    /// that phase's own in-situ velocity and density and against its own hydraulic diameter
    /// (Eq. 4.138), and the two are weighted by the wetted fraction <c>δ/(2π)</c> of the
    /// circumference, where <c>δ</c> solves <c>hl = (δ − sin δ) / (2π)</c>.
    /// </summary>
    public class MukherjeeBrillFrictionGradientCalculator : IFrictionGradientCalculator
    {
        private const double GravitationalConstant = 32.174; // lbm-ft/(lbf-s^2)
        private const double PsfPerPsi = 144.0;              // lbf/ft^2 per psi

        /// <summary>Within this fraction of either holdup limit the stratified geometry degenerates,
        /// so the gradient falls back to a direct mixture calculation.</summary>
        private const double MinimumPhaseFraction = 0.01;

        /// <summary>
        /// Only distributed patterns may reach this calculator. Its friction factor calculator
        /// throws on stratified flow, so Calculate must screen that pattern out first.
        /// </summary>
        private readonly FanningFrictionGradientCalculator _fanning =
            new FanningFrictionGradientCalculator(new MukherjeeBrillFrictionCalculator());

        public PressureGradient Calculate(FlowConditions conditions)
        {
            double N_LV = DunsAndRosHoldup.CalculateLiquidVelocityNumber(
                conditions.LiquidVelocityFtPerS,
                conditions.LiquidDensityLbPerFt3,
                conditions.SurfaceTensionDynesPerCm);
            double N_GV = DunsAndRosHoldup.CalculateGasVelocityNumber(
                conditions.GasVelocityFtPerS,
                conditions.LiquidDensityLbPerFt3,
                conditions.SurfaceTensionDynesPerCm);
            double N_L = DunsAndRosHoldup.CalculateLiquidViscosityNumber(
                conditions.LiquidViscosityCP,
                conditions.LiquidDensityLbPerFt3,
                conditions.SurfaceTensionDynesPerCm);

            // This is the same pattern test the friction factor calculator makes, so stratified
            // flow is sent to StratifiedGradient and never to _fanning.
            if (MukherjeeBrillHoldup.DetermineFlowPattern(N_LV, N_GV, N_L, conditions.AngleDegrees)
                != MukherjeeBrillFlowPattern.Stratified)
            {
                return _fanning.Calculate(conditions);
            }

            return StratifiedGradient(conditions);
        }

        /// <summary>Eqs. 4.138 and 4.144.</summary>
        private static PressureGradient StratifiedGradient(FlowConditions conditions)
        {
            double hl = conditions.LiquidHoldup;
            // Near either limit δ nears 0 or 2π. There the Newton derivative (1 − cos δ) vanishes,
            // and the in-situ velocity divides by a fraction near zero. For example, hl = 0.005
            // takes the mixture path.
            if (hl <= MinimumPhaseFraction || hl >= 1.0 - MinimumPhaseFraction)
            {
                // Degenerate geometry: one phase nearly fills the pipe, so the mixture friction
                // factor stands in.
                return new FanningFrictionGradientCalculator(new StratifiedMixtureFrictionFactor())
                    .Calculate(conditions);
            }

            double d = conditions.DiameterFeet;
            double delta = SolveDeltaFromHoldup(hl);

            double sin = Math.Sin(delta);
            double sinHalf = Math.Sin(delta / 2.0);
            // The two factors always sum to 2π, so each factor divided by 2π is that phase's area
            // fraction: 1 − hl for gas and hl for liquid.
            double gasAreaFactor = 2.0 * Math.PI - (delta - sin);          // D^2/4 units
            double liquidAreaFactor = delta - sin;

            // Eq. 4.138: each phase's hydraulic diameter.
            double gasAreaPerLength = d * gasAreaFactor / (2.0 * Math.PI - delta + 2.0 * sinHalf);
            // Hydraulic diameter is 4·area/perimeter, and each phase's perimeter includes the
            // interface chord. At hl = 0.5, δ = π and both diameters are d·π/(π + 2) ≈ 0.611·d.
            double liquidAreaPerLength = d * liquidAreaFactor / (delta + 2.0 * sinHalf);

            // In-situ velocity is superficial velocity divided by the phase fraction. For example,
            // 1 ft/s at hl = 0.25 gives 4 ft/s.
            double liquidVelocity = conditions.LiquidVelocityFtPerS / hl;
            double gasVelocity = conditions.GasVelocityFtPerS / (1.0 - hl);

            double liquidShear = WallShear(
                conditions.LiquidDensityLbPerFt3,
                liquidVelocity,
                liquidAreaPerLength,
                conditions.LiquidViscosityCP,
                conditions.RoughnessDmnl * d / liquidAreaPerLength);

            double gasShear = WallShear(
                conditions.GasDensityLbPerFt3,
                gasVelocity,
                gasAreaPerLength,
                conditions.GasViscosityCP,
                conditions.RoughnessDmnl * d / gasAreaPerLength);

            // Liquid shear acts on the wetted share δ/(2π) of the wall and gas shear on the rest.
            // At hl = 0.5 each takes half.
            double transferFactor = delta / (2.0 * Math.PI);

            // (psf/ft) / 144 = psi/ft.
            return PressureGradient.FromPsiPerFt(
                4.0 / d * (liquidShear * transferFactor + gasShear * (1.0 - transferFactor)) / PsfPerPsi);
        }

        /// <summary>Eq. 4.97 (with 4.96 rearranged): f·ρ·v^2/64.348.</summary>
        private static double WallShear(
            double densityLbPerFt3,
            double velocityFtPerS,
            double hydraulicDiameterFt,
            double viscosityCP,
            double relativeRoughness)
        {
            // Abs keeps the Reynolds number positive for reverse flow. The v·v term below is never
            // negative either, so shear does not change sign with flow direction.
            double reynolds = 1488.0 * densityLbPerFt3 * Math.Abs(velocityFtPerS)
                * hydraulicDiameterFt / viscosityCP;

            // A small hydraulic diameter can push the relative roughness past the range of Chen's
            // correlation, so it is capped at the correlation's validity bound.
            double boundedRoughness = Math.Min(relativeRoughness, RoughnessBounds.Any.Max);

            double f = FrictionFactorCalculator
                .Chen(ReynoldsNumber.From(reynolds), Roughness.From(boundedRoughness))
                .Dmnl;

            // 64.348 is 2 × 32.174 (2·gc), so the result is f·ρ·v²/(2·gc) in lbf/ft².
            return f * densityLbPerFt3 * velocityFtPerS * velocityFtPerS / 64.348;
        }

        /// <summary>
        /// Eq. 4.138, inverted: the <c>delta</c> in (0, 2π) for which
        /// <c>hl(delta) = (delta − sin delta) / (2π)</c> is the given holdup. hl(delta) is
        /// monotonic with <c>hl'(delta) = (1 − cos delta) / (2π)</c>.
        /// </summary>
        private static double SolveDeltaFromHoldup(double hl)
        {
            double twoPi = 2.0 * Math.PI;

            // The guess π is the root for hl = 0.5. The bounds keep δ off 0 and 2π, where the
            // derivative is zero. With hl held inside (0.01, 0.99) by the caller, the root lies
            // within these bounds.
            return Solver.FindRootNewton(
                delta => (delta - Math.Sin(delta)) / twoPi - hl,
                delta => (1.0 - Math.Cos(delta)) / twoPi,
                initialGuess: Math.PI,
                lowerBound: 1e-6,
                upperBound: twoPi - 1e-6,
                options: new SolverOptions { Tolerance = 1e-10, MaxIterations = 100 }).Value;
        }

        /// <summary>
        /// The mixture friction factor used where the stratified flow has no usable geometry: the
        /// same no-slip Chen calculation the other Mukherjee and Brill patterns use.
        /// </summary>
        private sealed class StratifiedMixtureFrictionFactor : IFrictionFactorCalculator
        {
            public FrictionFactor Calculate(FlowConditions conditions)
            {
                double NRe = 1488.0 * conditions.NoSlipDensityLbPerFt3 * conditions.MixtureVelocityFtPerS
                    * conditions.DiameterFeet / conditions.NoSlipViscosityCP;
                return FrictionFactorCalculator.Chen(ReynoldsNumber.From(NRe), conditions.Roughness);
            }
        }
    }
}
