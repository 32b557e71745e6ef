using System;
using System.Linq;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Components;
using Mimebex.Engineering.VFP.Holdup;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Friction
{
    /// <summary>
    /// Friction factor calculation for the Orkiszewski method
    /// </summary>
    public class OrkiszewskiFrictionCalculator : IFrictionFactorCalculator
    {
        private readonly OrkiszewskiHoldup _holdupCalculator;
        private readonly DunsAndRosFrictionCalculator _dunsRosFriction;

        public OrkiszewskiFrictionCalculator()
        {
            _holdupCalculator = new OrkiszewskiHoldup();
            _dunsRosFriction = new DunsAndRosFrictionCalculator();
        }

        /// <param name="isWaterContinuous">
        /// Whether this calculation's liquid phase is water-continuous, which the holdup
        /// correlation uses.
        /// </param>
        public OrkiszewskiFrictionCalculator(bool isWaterContinuous)
        {
            _holdupCalculator = new OrkiszewskiHoldup(isWaterContinuous);
            _dunsRosFriction = new DunsAndRosFrictionCalculator();
        }

        /// <summary>
        /// The pattern comes from the same PatternFlow and Inputs that
        /// TryGetSlugFlowFrictionMultiplier uses, so the two always agree on whether a case is
        /// slug.
        /// </summary>
        public FrictionFactor Calculate(FlowConditions conditions)
        {
            FlowVelocities flow = PatternFlow(conditions);
            OrkiszewskiHoldup.OrkiszewskiInputs inputs = OrkiszewskiHoldup.Inputs(conditions);
            OrkiszewskiFlowPattern flowPattern = OrkiszewskiHoldup.DetermineFlowPattern(flow, inputs);

            return flowPattern switch
            {
                OrkiszewskiFlowPattern.Bubble => CalculateBubbleFlowFriction(conditions),
                OrkiszewskiFlowPattern.Slug => CalculateSlugFlowFriction(conditions, flow, inputs),
                OrkiszewskiFlowPattern.Transition or OrkiszewskiFlowPattern.Mist =>
                    _dunsRosFriction.Calculate(conditions),
                _ => throw new System.Diagnostics.UnreachableException($"Unknown flow pattern: {flowPattern}")
            };
        }

        /// <summary>
        /// The two-phase velocities the flow-pattern map and the holdup correlations are scaled
        /// by, taken from the conditions, with the input liquid fraction as the liquid in-situ
        /// fraction.
        /// </summary>
        internal static FlowVelocities PatternFlow(FlowConditions conditions)
        {
            // Both in-situ fractions come from the input liquid fraction, so they always sum to 1
            // and conditions.LiquidHoldup plays no part in the pattern map.
            return new FlowVelocities(
                conditions.LiquidVelocityFtPerS,
                conditions.GasVelocityFtPerS,
                conditions.MixtureVelocityFtPerS,
                GasInputFraction: 1.0 - conditions.LiquidInputFraction,
                LiquidInputFraction: conditions.LiquidInputFraction);
        }

        /// <summary>
        /// The slug-flow friction multiplier <c>[(v_sL + v_B)/(v_m + v_B)] + Γ</c> for this
        /// interval, or <c>false</c> where the flow is not slug or the slip density falls below
        /// the no-slip density.
        /// </summary>
        internal bool TryGetSlugFlowFrictionMultiplier(FlowConditions conditions, out double multiplier)
        {
            // The out value must be set before each early false return, so it starts at zero.
            multiplier = 0;

            FlowVelocities flow = PatternFlow(conditions);
            OrkiszewskiHoldup.OrkiszewskiInputs inputs = OrkiszewskiHoldup.Inputs(conditions);
            if (OrkiszewskiHoldup.DetermineFlowPattern(flow, inputs) != OrkiszewskiFlowPattern.Slug)
            {
                return false;
            }

            // This matches the switch in CalculateSlugFlowFriction. When slip density is below
            // no-slip density, the factor there uses no-slip properties and the multiplier is
            // withheld, so the gradient falls back to plain Fanning.
            if (_holdupCalculator.GetSlugFlowSlipDensity(flow, inputs) < conditions.NoSlipDensityLbPerFt3)
            {
                return false;
            }

            multiplier = GetSlugFlowFrictionMultiplier(conditions, flow, inputs);
            return true;
        }

        private static FrictionFactor CalculateBubbleFlowFriction(FlowConditions conditions)
        {
            return GriffithBubbleFriction.FrictionFactor(conditions);
        }

        /// <summary>Slug-flow friction factor: the Reynolds number is taken on the liquid
        /// properties, or on the no-slip mixture where the slip density is below the no-slip
        /// density.</summary>
        private FrictionFactor CalculateSlugFlowFriction(
            FlowConditions conditions,
            FlowVelocities flow,
            OrkiszewskiHoldup.OrkiszewskiInputs inputs)
        {
            // For slug flow the default Reynolds number uses liquid density and viscosity with the
            // mixture velocity. It is replaced below only when slip density is below no-slip
            // density.
            double NRe = 1488 * conditions.LiquidDensityLbPerFt3 * conditions.MixtureVelocityFtPerS * conditions.DiameterFeet / conditions.LiquidViscosityCP;

            double slipDensity = _holdupCalculator.GetSlugFlowSlipDensity(flow, inputs);
            double noSlipDensity = conditions.NoSlipDensityLbPerFt3;
            if (slipDensity < noSlipDensity)
            {
                NRe = 1488 * noSlipDensity * conditions.MixtureVelocityFtPerS * conditions.DiameterFeet / conditions.NoSlipViscosityCP;
            }

            return FrictionFactorCalculator.Chen(ReynoldsNumber.From(NRe), conditions.Roughness);
        }

        /// <summary>
        /// The slug-flow friction multiplier <c>[(v_sL + v_B)/(v_m + v_B)] + Γ</c>, with the
        /// bubble-rise velocity and the liquid distribution coefficient taken from the fluid
        /// state and the pipe.
        /// </summary>
        public double GetSlugFlowFrictionMultiplier(
            FlowConditions conditions,
            FlowVelocities flow,
            Pipe pipe,
            VfpFluidState state)
        {
            return GetSlugFlowFrictionMultiplier(conditions, flow, OrkiszewskiHoldup.Inputs(state, pipe));
        }

        /// <summary>
        /// Γ depends on vB, so the bubble-rise velocity is found first. For example, v_sL = 2, vB =
        /// 1, v_m = 5 and Γ = 0.1 give (3/6) + 0.1 = 0.6.
        /// </summary>
        internal double GetSlugFlowFrictionMultiplier(
            FlowConditions conditions,
            FlowVelocities flow,
            OrkiszewskiHoldup.OrkiszewskiInputs inputs)
        {
            double vB = _holdupCalculator.GetBubbleRiseVelocity(inputs, flow);
            double GammaM = _holdupCalculator.GetLiquidDistributionCoefficient(inputs, flow, vB);
            double vm = conditions.MixtureVelocityFtPerS;

            return ((conditions.LiquidVelocityFtPerS + vB) / (vm + vB)) + GammaM;
        }
    }

    /// <summary>
    /// Orkiszewski's slug-flow friction pressure gradient, <c>2·f·ρ_L·v_m²/(gc·d)</c> times the
    /// slug-flow friction multiplier. Where the multiplier does not apply, the standard Fanning
    /// calculation with the Orkiszewski friction factor is used instead.
    /// </summary>
    internal sealed class OrkiszewskiSlugFrictionGradientCalculator : IFrictionGradientCalculator
    {
        private const double GravitationalConstant = 32.174; // lbm-ft/(lbf-s^2)

        private readonly OrkiszewskiFrictionCalculator _frictionFactor;
        private readonly FanningFrictionGradientCalculator _otherPatterns;

        public OrkiszewskiSlugFrictionGradientCalculator(OrkiszewskiFrictionCalculator frictionFactor)
        {
            _frictionFactor = frictionFactor ?? throw new ArgumentNullException(nameof(frictionFactor));
            _otherPatterns = new FanningFrictionGradientCalculator(frictionFactor);
        }

        /// <summary>
        /// The multiplied gradient is used only for slug flow with slip density at or above no-slip
        /// density. Every other case uses the Fanning form with the Orkiszewski friction factor.
        /// </summary>
        public PressureGradient Calculate(FlowConditions conditions)
        {
            if (!_frictionFactor.TryGetSlugFlowFrictionMultiplier(conditions, out double multiplier))
            {
                return _otherPatterns.Calculate(conditions);
            }

            // Here the flow is slug with slip density at or above no-slip density, so f is the
            // Chen factor on the liquid-property Reynolds number.
            double f = _frictionFactor.Calculate(conditions).Dmnl;
            double vMix = conditions.MixtureVelocityFtPerS;
            // Dividing by gc·d turns lbm/ft³ · ft²/s² into lbf/ft² per ft, and dividing by 144
            // gives psi/ft. The density is ρ_L, not the no-slip density.
            double psiPerFt = 2.0 * f * conditions.LiquidDensityLbPerFt3 * vMix * vMix
                              / (GravitationalConstant * conditions.DiameterFeet * 144.0) * multiplier;
            return PressureGradient.FromPsiPerFt(psiPerFt);
        }
    }
}
