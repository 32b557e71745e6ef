using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;
using System;
using System.Linq;

namespace Mimebex.Engineering.VFP.Friction
{
    /// <summary>
    /// Poettmann-Carpenter two-phase friction factor, Brill &amp; Mukherjee (2006) Eq. 4.20 with
    /// Fig. 4.1, <c>Δpf/Δx = fTP · ρn · vm² / (2·gc·d)</c>.
    /// </summary>
    public class PoettmannCarpenterFrictionCalculator : IFrictionFactorCalculator
    {
        // Figure 4.1 is projected only over ρn·vm·d ∈ [3, 120].
        private const double MinInertia = 3.0,
                             MaxInertia = 120.0;

        // Brill & Mukherjee (2006) Fig. 4.1 digitisation: base-10 log of the inertia axis, and of the
        // friction factor at the same point.
        private static readonly double[] LogInertia = new double[] { 3.0, 3.5, 4, 5, 6, 8, 10, 15, 20, 30, 40, 60, 80, 120 }
                                                          .Select(Math.Log10).ToArray();
        /// <summary>
        /// These arrays run in parallel, 14 points each, with inertia rising and factor falling.
        /// Interpolating linearly in log-log space makes each segment a power law.
        /// </summary>
        private static readonly double[] LogFactor  = new double[] { 7.84, 4.5, 2.87, 1.254, 0.825, 0.421, 0.264, 0.1245, 0.0736, 0.0398, 0.0247, 0.0136, 0.0086, 0.0049 }
                                                          .Select(Math.Log10).ToArray();

        public PoettmannCarpenterFrictionCalculator() { }

        /// <summary>
        /// Poettmann and Carpenter's friction factor from figure 4.1 of Brill and Mukherjee,
        /// evaluated at ρ_n·v_m·d and divided by four.
        /// </summary>
        public FrictionFactor Calculate(FlowConditions conditions)
        {
            // The product is ρn·vm·d in lbm/(ft·s). Anything below 3, or not finite, throws.
            double twoPhaseMultiplier = Figure41(conditions.NoSlipDensityLbPerFt3 * conditions.MixtureVelocityFtPerS * conditions.DiameterFeet);
            // The chart value is divided by four. For example, inertia 10 reads 0.264, which gives
            // 0.066.
            return FrictionFactor.From(twoPhaseMultiplier / 4.0);
        }

        /// <summary>
        /// Figure 4.1's log-log interpolation evaluated at ρ·v_m·d in lbm/(ft·s). Values below 3
        /// are rejected; above 120 the last point, 0.0049, is held.
        /// </summary>
        public static double Figure41(double inertiaLbmPerFtS)
        {
            // After this check the input is finite and at least 3, so the first branch below is
            // taken only at exactly 3.
            RejectBelowFigure41(inertiaLbmPerFtS);

            double logInertia = Math.Log10(inertiaLbmPerFtS);
            if (logInertia <= LogInertia[0])
            {
                return Math.Pow(10, LogFactor[0]);
            }
            if (logInertia >= LogInertia[^1])
            {
                return Math.Pow(10, LogFactor[^1]);
            }

            // 14 points, so a linear scan is enough.
            int upper = 1;
            // The scan stops at the first point at or above the input. Since the input is below
            // the last point here, upper never passes 13.
            while (LogInertia[upper] < logInertia)
            {
                upper++;
            }
            // For example, inertia 7 lies between 6 and 8 with fraction ≈ 0.536. The log factor is
            // then −0.0835 + 0.536·(−0.2922) ≈ −0.240, which gives a factor of about 0.575.
            double fraction = (logInertia - LogInertia[upper - 1]) / (LogInertia[upper] - LogInertia[upper - 1]);

            return Math.Pow(10, LogFactor[upper - 1] + fraction * (LogFactor[upper] - LogFactor[upper - 1]));
        }

        private static void RejectBelowFigure41(double inertiaLbmPerFtS)
        {
            // NaN fails the comparison on its own. IsFinite additionally rejects positive
            // infinity.
            if (inertiaLbmPerFtS >= MinInertia && double.IsFinite(inertiaLbmPerFtS))
            {
                return;
            }
            throw new ArgumentOutOfRangeException(
                nameof(inertiaLbmPerFtS),
                inertiaLbmPerFtS,
                "Poettmann-Carpenter ρn·vm·d must be at least 3 lbm/(ft·s): Brill & Mukherjee's Fig. 4.1 gives no factor below that, and category \"a\" methods are satisfactory only at high rates. " +
                $"Got: {inertiaLbmPerFtS}");
        }
    }
}
