using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Holdup;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Friction
{
    /// <summary>
    /// Friction calculator for the Duns and Ros flow pattern map (Beggs &amp; Brill [1973] 2003
    /// SPE Monograph, Section 3.4.2). Weights pattern-specific friction factors by transition.
    /// </summary>
    public class DunsAndRosFrictionCalculator : IFrictionFactorCalculator
    {
        public DunsAndRosFrictionCalculator()
        {
        }

        /// <summary>
        /// The three dimensionless numbers all use the same liquid density and surface tension, and
        /// the flow pattern from them alone picks the friction branch.
        /// </summary>
        public FrictionFactor Calculate(FlowConditions conditions)
        {
            double nlv = DunsAndRosHoldup.CalculateLiquidVelocityNumber(
                conditions.LiquidVelocityFtPerS,
                conditions.LiquidDensityLbPerFt3,
                conditions.SurfaceTensionDynesPerCm);

            double ngv = DunsAndRosHoldup.CalculateGasVelocityNumber(
                conditions.GasVelocityFtPerS,
                conditions.LiquidDensityLbPerFt3,
                conditions.SurfaceTensionDynesPerCm);

            double nd = DunsAndRosHoldup.CalculateDiameterNumber(
                conditions.DiameterFeet,
                conditions.LiquidDensityLbPerFt3,
                conditions.SurfaceTensionDynesPerCm);

            DunsRosFlowPattern pattern =
                DunsAndRosHoldup.DetermineFlowPattern(ngv, nlv, nd);

            // Bubble and Slug share one formula. Transition evaluates both the Bubble/Slug and the
            // Mist factors and blends them.
            return pattern switch
            {
                DunsRosFlowPattern.Bubble => CalculateBubbleSlugFriction(conditions, nd),
                DunsRosFlowPattern.Slug => CalculateBubbleSlugFriction(conditions, nd),
                DunsRosFlowPattern.Transition => CalculateTransitionFriction(conditions, nlv, ngv, nd),
                DunsRosFlowPattern.Mist => CalculateMistFriction(conditions),
                _ => throw new System.Diagnostics.UnreachableException($"Unknown flow pattern: {pattern}"),
            };
        }

        /// <summary>Bubble and Slug friction (Duns and Ros 2003: eq 3.26-3.27): f = f1·F2/F3.</summary>
        private FrictionFactor CalculateBubbleSlugFriction(FlowConditions conditions, double Nd)
        {
            // 1488 makes ρ·v·d/μ dimensionless for lb/ft³, ft/s, ft and cP; e.g. ρ=62.4, vsl=1,
            // d=0.25, μ=1 gives Re ≈ 23,213. Only the superficial liquid velocity enters here.
            double f1 = Friction.FrictionFactorCalculator.Chen(
                ReynoldsNumber.From(1488.0 * conditions.LiquidDensityLbPerFt3 * conditions.LiquidVelocityFtPerS *
                                   conditions.DiameterFeet / conditions.LiquidViscosityCP),
                conditions.Roughness).Dmnl;

            double f2 = CalculateF2Correction(
                f1, conditions.GasVelocityFtPerS, conditions.LiquidVelocityFtPerS, Nd);

            double f3 = CalculateF3Correction(
                f1, conditions.GasVelocityFtPerS, conditions.LiquidVelocityFtPerS);

            // f2 is at least 1 and f3 is at least 1, so f1 is raised by f2 and lowered by f3.
            return FrictionFactor.From(f1 * f2 / f3);
        }

        /// <summary>Mist friction (Duns and Ros 2003: eq 3.29-3.30) with effective roughness.</summary>
        private FrictionFactor CalculateMistFriction(FlowConditions conditions)
        {
            double reff = 1488.0 * conditions.GasDensityLbPerFt3 * conditions.GasVelocityFtPerS *
                         conditions.DiameterFeet / conditions.GasViscosityCP;

            double effectiveRoughnessFeet = CalculateEffectiveRoughness(conditions);

            // Above a relative effective roughness of 0.05 this explicit expression replaces Chen;
            // it is the Moody form divided by 4, so it stays Fanning like Chen: a ratio of 0.1 gives
            // about 0.0267.
            if (effectiveRoughnessFeet / conditions.DiameterFeet > 0.05)
            {
                double re = effectiveRoughnessFeet / conditions.DiameterFeet;
                return FrictionFactor.From(
                    1.0 / Math.Pow(4.0 * Math.Log10(0.27 * re), 2.0) + 0.067 * Math.Pow(re, 1.73));
            }

            // Chen receives the effective roughness as a ratio over the diameter, not the pipe's
            // own roughness.
            return Friction.FrictionFactorCalculator.Chen(
                ReynoldsNumber.From(reff),
                Roughness.From(effectiveRoughnessFeet / conditions.DiameterFeet));
        }

        /// <summary>Transition friction: linear interpolation between Bubble/Slug and Mist (eq 3.34).</summary>
        private FrictionFactor CalculateTransitionFriction(
            FlowConditions conditions, double Nlv, double Ngv, double Nd)
        {
            var (lambdaTransition, gvBubbleSlug, gvMist) =
                DunsAndRosHoldup.GetFlowPatternBoundaries(Nlv, Nd);

            // g is 1 at the Bubble/Slug boundary and 0 at the Mist boundary; e.g. boundaries 50
            // and 75 with Ngv=60 give g=0.6.
            double g = (gvMist - Ngv) / (gvMist - gvBubbleSlug);

            // Both factors are computed in full at the same conditions; only their weights change
            // across the transition.
            double fBubbleSlug = CalculateBubbleSlugFriction(conditions, Nd).Dmnl;
            double fMist = CalculateMistFriction(conditions).Dmnl;

            return FrictionFactor.From(g * fBubbleSlug + (1.0 - g) * fMist);
        }

        /// <summary>F2 correction factor (Duns and Ros 2003: eq 3.28).</summary>
        private static double CalculateF2Correction(double f1, double vsg, double vsl, double Nd)
        {
            // With no liquid velocity there is no ratio to form, so the correction is neutral.
            if (vsl < 1e-10)
                return 1.0;

            // e.g. f1=0.005, vsg=20, Nd=27 (Nd^(2/3)=9), vsl=1 gives x=0.225 and F2=1.0125.
            double x = f1 * vsg * Math.Pow(Nd, 2.0 / 3.0) / (4.0 * vsl);

            if (x <= 0.1) return 1.0;
            // At x=1 this piece and the next both give 1.09.
            if (x <= 1.0) return 1.0 + 0.1 * (x - 0.1);
            if (x <= 10.0) return 1.09 + 0.11 * (x - 1.0);
            return 2.0;
        }

        /// <summary>F3 correction factor (Duns and Ros 2003: eq 3.31).</summary>
        private static double CalculateF3Correction(double f1, double vsg, double vsl)
        {
            if (vsl < 1e-10)
                return 1.0;

            // Non-negative velocities keep x ≥ 0; the check below keeps Sqrt from returning NaN.
            double x = vsg / (50.0 * vsl);
            if (x < 0.0)
                return 1.0;

            return 1.0 + f1 * 0.25 * Math.Sqrt(x);
        }

        /// <summary>
        /// Effective roughness for Mist (Gray's correlation from Beggs &amp; Brill 2003 Section 3.4.2).
        /// </summary>
        private static double CalculateEffectiveRoughness(FlowConditions conditions)
        {
            double pg = conditions.GasDensityLbPerFt3;
            double vg = conditions.GasVelocityFtPerS;
            // Consistent field units: σ in lbm/s² and μL in lbm/(ft·s), so the roughness comes out in feet.
            double sigma = FieldUnitConversions.SurfaceTensionLbmPerS2(conditions.SurfaceTensionDynesPerCm);
            double uL = conditions.LiquidViscosityCP / 1488.0;
            double rhoL = conditions.LiquidDensityLbPerFt3;
            double d = conditions.DiameterFeet;

            // er cancels out of t = x·p, so t = ρg·vg²·μL²/(ρL·σ²) does not depend on it.
            double er = 0.0001;

            double x = pg * vg * vg * er / sigma;
            double p = uL * uL / (rhoL * sigma * er);
            double t = x * p;

            double eeff;
            if (t <= 0.005)
            {
                // At zero gas density or velocity this is infinite, and the Min below then caps it
                // at half the diameter.
                eeff = 0.0749 * sigma / (pg * vg * vg);
            }
            else
            {
                eeff = 0.3713 * sigma / (pg * vg * vg) *
                       Math.Pow(t, 0.302);
            }

            // The Max is applied first, so the result lies between the pipe's absolute roughness
            // and 0.5·d, with the 0.5·d cap winning if the two conflict.
            eeff = Math.Max(eeff, conditions.RoughnessDmnl * d);
            eeff = Math.Min(eeff, 0.5 * d);

            return eeff;
        }
    }
}
