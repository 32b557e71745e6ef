/*
 * Computes how a two-phase TP flash result (vapour fraction V, liquid and vapour compositions x
 * and y, and phase Z values) changes with pressure and with each feed mole fraction. Calculate and
 * CalculateFiniteDifference first force the calculator to a two-phase limit, flash once at the
 * base point, and pass that equilibrium to an assembler. Assemble tries AnalyticFlashDerivatives
 * first and falls back to central differences. AssembleFiniteDifference re-flashes a new two-phase
 * calculator at perturbed pressures and renormalised feeds, then divides each difference by twice
 * the step.
 */
using System;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Flash
{
    public static class FlashDerivatives
    {
        /// <summary>
        /// Relative pressure step: the absolute step is |P| times this value, but never less than
        /// 1.
        /// </summary>
        public const double DefaultPressureRelStep = 1e-6;
        /// <summary>
        /// Absolute amount added to and subtracted from one feed mole fraction before the feed is
        /// renormalised.
        /// </summary>
        public const double DefaultCompositionStep = 1e-6;

        public static FlashWithDerivativesResult Calculate(
            FlashCalculator flash,
            double T,
            double P,
            double pressureRelStep = DefaultPressureRelStep,
            double compositionStep = DefaultCompositionStep)
        {
            ArgumentNullException.ThrowIfNull(flash);

            // Same two-phase substitution as CalculateFiniteDifference, so the baseline and every
            // re-flash in AssembleFiniteDifference use the same phase layout.
            flash = TwoPhaseTwin(flash);
            var eq = flash.Calculate(new FlashSpec.TP(T, P));
            var jac = Assemble(flash, T, P, eq, pressureRelStep, compositionStep);
            return new FlashWithDerivativesResult { Equilibrium = eq, Jacobian = jac };
        }

        public static FlashJacobian Assemble(
            FlashCalculator flash,
            double T,
            double P,
            PhaseEquilibrium eq,
            double pressureRelStep = DefaultPressureRelStep,
            double compositionStep = DefaultCompositionStep)
        {
            ArgumentNullException.ThrowIfNull(flash);
            ArgumentNullException.ThrowIfNull(eq);

            // Any case that TryAssemble declines gets the central-difference Jacobian, built with
            // the same steps.
            if (AnalyticFlashDerivatives.TryAssemble(flash, T, P, eq, out var analytic))
            {
                return analytic;
            }

            return AssembleFiniteDifference(flash, T, P, eq, pressureRelStep, compositionStep);
        }

        /// <summary>
        /// The central-difference <see cref="FlashJacobian"/>, independent of
        /// any analytic derivation.
        ///
        /// Kept as a reference the analytic derivatives are checked against,
        /// and as the safety net for any phase layout or equation whose
        /// differentiation has not been derived.
        /// </summary>
        public static FlashWithDerivativesResult CalculateFiniteDifference(
            FlashCalculator flash,
            double T,
            double P,
            double pressureRelStep = DefaultPressureRelStep,
            double compositionStep = DefaultCompositionStep)
        {
            ArgumentNullException.ThrowIfNull(flash);

            // Always derives from the two-phase layout: a single-phase vapour
            // baseline has V = 1 and no liquid to differentiate.
            flash = TwoPhaseTwin(flash);
            var eq = flash.Calculate(new FlashSpec.TP(T, P));
            var jac = AssembleFiniteDifference(flash, T, P, eq, pressureRelStep, compositionStep);
            return new FlashWithDerivativesResult { Equilibrium = eq, Jacobian = jac };
        }

        public static FlashJacobian AssembleFiniteDifference(
            FlashCalculator flash,
            double T,
            double P,
            PhaseEquilibrium eq,
            double pressureRelStep = DefaultPressureRelStep,
            double compositionStep = DefaultCompositionStep)
        {
            ArgumentNullException.ThrowIfNull(flash);
            ArgumentNullException.ThrowIfNull(eq);

            // The feed comes from the calculator, not from eq, so eq must be the equilibrium of
            // this feed at T and P.
            var feed = flash.Feed;
            int n = feed.N;

            var zBase = feed.GetMoleFractions();
            var xBase = eq.Liquid.Mixture.GetMoleFractions();
            var yBase = eq.Vapor.Mixture.GetMoleFractions();

            // V, X, Y, ZL and ZV hold the baseline values. The derivative arrays are allocated
            // here and filled below, where DX_DZ[i, j] is the derivative of x_i with respect to
            // z_j.
            var jac = new FlashJacobian(n)
            {
                V = eq.V,
                X = xBase,
                Y = yBase,
                ZL = eq.Liquid.Z,
                ZV = eq.Vapor.Z,
                DX_DP = new double[n],
                DY_DP = new double[n],
                DV_DZ = new double[n],
                DX_DZ = new double[n, n],
                DY_DZ = new double[n, n],
                DZL_DZ = new double[n],
                DZV_DZ = new double[n],
            };

            // Example: with P = 1e5 and a relative step of 1e-6 the product is 0.1, so the floor
            // applies and dP = 1. With P = 5e6 the step is dP = 5.
            double dP = Math.Max(1.0, Math.Abs(P) * pressureRelStep);
            var plus = FlashAt(flash, T, P + dP, zBase, feed);
            var minus = FlashAt(flash, T, P - dP, zBase, feed);
            // The two flashes are 2·dP apart, which is why that spacing is the divisor.
            FillPressureDerivatives(jac, plus, minus, 2.0 * dP);

            for (int j = 0; j < n; j++)
            {
                // Each column works on its own copies, so zBase stays unchanged for the next j.
                var zPlus = (double[])zBase.Clone();
                var zMinus = (double[])zBase.Clone();
                zPlus[j] += compositionStep;
                zMinus[j] -= compositionStep;
                // Renormalising shrinks the actual change in z_j and shifts the other fractions as
                // well. For n = 2, z = (0.5, 0.5) and a step of 1e-6, zPlus becomes about
                // (0.5000005, 0.4999995).
                Renormalize(zPlus);
                Renormalize(zMinus);

                var plusComp = FlashAt(flash, T, P, zPlus, feed);
                var minusComp = FlashAt(flash, T, P, zMinus, feed);

                // The divisor uses the nominal compositionStep, not the difference left after
                // renormalisation.
                double scale = 1.0 / (2.0 * compositionStep);
                jac.DV_DZ[j] = (plusComp.V - minusComp.V) * scale;
                jac.DZL_DZ[j] = (plusComp.Liquid.Z - minusComp.Liquid.Z) * scale;
                jac.DZV_DZ[j] = (plusComp.Vapor.Z - minusComp.Vapor.Z) * scale;

                var plusX = plusComp.Liquid.Mixture.GetMoleFractions();
                var minusX = minusComp.Liquid.Mixture.GetMoleFractions();
                var plusY = plusComp.Vapor.Mixture.GetMoleFractions();
                var minusY = minusComp.Vapor.Mixture.GetMoleFractions();

                for (int i = 0; i < n; i++)
                {
                    jac.DX_DZ[i, j] = (plusX[i] - minusX[i]) * scale;
                    jac.DY_DZ[i, j] = (plusY[i] - minusY[i]) * scale;
                }
            }

            return jac;
        }

        /// <summary>
        /// Fills the pressure column from the flashes at P + dP and P − dP. twoDp is the full
        /// spacing between them.
        /// </summary>
        private static void FillPressureDerivatives(FlashJacobian jac, PhaseEquilibrium plus, PhaseEquilibrium minus, double twoDp)
        {
            double inv = 1.0 / twoDp;
            jac.DV_DP = (plus.V - minus.V) * inv;
            jac.DZL_DP = (plus.Liquid.Z - minus.Liquid.Z) * inv;
            jac.DZV_DP = (plus.Vapor.Z - minus.Vapor.Z) * inv;

            var plusX = plus.Liquid.Mixture.GetMoleFractions();
            var minusX = minus.Liquid.Mixture.GetMoleFractions();
            var plusY = plus.Vapor.Mixture.GetMoleFractions();
            var minusY = minus.Vapor.Mixture.GetMoleFractions();

            for (int i = 0; i < jac.N; i++)
            {
                jac.DX_DP[i] = (plusX[i] - minusX[i]) * inv;
                jac.DY_DP[i] = (plusY[i] - minusY[i]) * inv;
            }
        }

        /// <summary>
        /// The differentiated flash is the two-phase one; a calculator with
        /// any other phase limit is rebuilt with its options cloned.
        /// Every other option is honoured unchanged.
        /// </summary>
        private static FlashCalculator TwoPhaseTwin(FlashCalculator flash)
        {
            return flash.Options.MaxPhases == 2
                ? flash
                : new FlashCalculator(flash.EoS, flash.Feed, flash.Options with { MaxPhases = 2 });
        }

        private static PhaseEquilibrium FlashAt(
            FlashCalculator template,
            double T,
            double P,
            double[] z,
            Mixture baseFeed)
        {
            // Builds a feed with the base components and the perturbed fractions. A new calculator
            // is made for each point, reusing the template's EoS and options with MaxPhases forced
            // to 2.
            var feed = Mixture.CreateUnchecked(baseFeed.ComponentsArray, z);
            var flash = new FlashCalculator(template.EoS, feed, template.Options with { MaxPhases = 2 });
            return flash.Calculate(new FlashSpec.TP(T, P));
        }

        private static void Renormalize(double[] z)
        {
            double sum = 0.0;
            for (int i = 0; i < z.Length; i++)
            {
                // Clamps a fraction pushed to zero or below, such as 0 − 1e-6, to 1e-30 so the
                // feed stays positive before scaling.
                if (z[i] < 1e-30) z[i] = 1e-30;
                sum += z[i];
            }
            for (int i = 0; i < z.Length; i++)
            {
                // Dividing by the clamped sum makes the fractions add up to 1 again.
                z[i] /= sum;
            }
        }
    }
}
