/*
 * Picks a Mukherjee and Brill friction factor by flow pattern. Three dimensionless numbers from
 * the Duns and Ros helpers, together with the pipe angle, select the pattern. Bubble and slug then
 * take Chen's factor at the no-slip mixture Reynolds number, and annular mist scales that same
 * factor by a ratio looked up from the holdup ratio. Stratified flow is refused because it needs a
 * two-fluid gradient instead. Each call works only from the conditions passed in, and no state is
 * kept between calls.
 */
using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Holdup;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Friction
{
    /// <summary>
    /// Friction factor calculation for the Mukherjee and Brill method
    /// </summary>
    public class MukherjeeBrillFrictionCalculator : IFrictionFactorCalculator
    {
        public MukherjeeBrillFrictionCalculator() { }

        public FrictionFactor Calculate(FlowConditions conditions)
        {
            // The liquid velocity, gas velocity and liquid viscosity numbers are all scaled by
            // liquid density and surface tension, so the gas number also takes the liquid density.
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
            MukherjeeBrillFlowPattern flowPattern = MukherjeeBrillHoldup.DetermineFlowPattern(
                N_LV,
                N_GV,
                N_L,
                conditions.AngleDegrees);

            // Any pattern outside the four handled ones falls to the unreachable case rather than
            // returning a default factor.
            return flowPattern switch
            {
                MukherjeeBrillFlowPattern.Bubble or MukherjeeBrillFlowPattern.Slug =>
                    CalculateBubbleSlugFriction(conditions),
                MukherjeeBrillFlowPattern.AnnularMist =>
                    CalculateAnnularFriction(conditions),

                // Stratified flow has no mixture friction factor: its gradient is a two-fluid balance
                // (Eq. 4.144), supplied by MukherjeeBrillFrictionGradientCalculator.
                MukherjeeBrillFlowPattern.Stratified =>
                    throw new ArgumentException(
                        "Mukherjee and Brill stratified flow has no mixture friction factor - " +
                        "its gradient is a two-fluid balance (Eq. 4.144). Use " +
                        "MukherjeeBrillFrictionGradientCalculator, which the pipe flow model already does."),
                _ => throw new System.Diagnostics.UnreachableException(
                        $"Unknown flow pattern: {flowPattern}")
            };
        }

        /// <summary>Friction factor for bubble or slug flow pattern in Mukherjee and Brill's model.</summary>
        private FrictionFactor CalculateBubbleSlugFriction(FlowConditions conditions)
        {
            // This is the Reynolds number in field units: with ρn = 50 lbm/ft³, vm = 10 ft/s, d =
            // 0.25 ft and μn = 1 cP it is 1488·50·10·0.25/1 = 186,000.
            double NRe = 1488 * conditions.NoSlipDensityLbPerFt3 * conditions.MixtureVelocityFtPerS *
                conditions.DiameterFeet / conditions.NoSlipViscosityCP;
            return FrictionFactorCalculator.Chen(ReynoldsNumber.From(NRe), conditions.Roughness);
        }

        /// <summary>Friction factor for annular or mist flow pattern in Mukherjee and Brill's model.</summary>
        private FrictionFactor CalculateAnnularFriction(FlowConditions conditions)
        {
            double NRe = 1488 * conditions.NoSlipDensityLbPerFt3 * conditions.MixtureVelocityFtPerS *
                conditions.DiameterFeet / conditions.NoSlipViscosityCP;
            double f = FrictionFactorCalculator.Chen(ReynoldsNumber.From(NRe), conditions.Roughness).Dmnl;
            // The annular factor starts from the same no-slip Chen value, then is corrected by a
            // ratio that depends only on how the in-situ holdup compares with the input liquid
            // fraction.
            double holdupRatio = MukherjeeBrillHoldup.GetHoldupRatio(conditions.LiquidInputFraction, conditions.LiquidHoldup);
            double frictionFactorRatio = MukherjeeBrillHoldup.GetFrictionFactorRatio(holdupRatio);
            return FrictionFactor.From(f * frictionFactorRatio);
        }
    }
}
