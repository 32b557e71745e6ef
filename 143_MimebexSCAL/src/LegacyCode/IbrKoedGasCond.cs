using Conditions;
using System;

namespace Mimebex.SCAL.LegacyCode
{
    [Obsolete("", true)]
    public static class IbrKoedGasCond
    {
        /// <summary>
        /// Function for calculating KgKrg
        /// </summary>
        /// <param name="Sg">The saturation of gas</param>
        /// <param name="Slc">The liquid saturation at the critical point</param>
        /// <returns>Rerlative permeability Krc</returns>
        public static double KrcgIKGasCond(double Sg, double Slc)
        {
            Condition.Requires(Sg, nameof(Sg)).IsInRange(0.0, 1.0);
            Condition.Requires(Slc, nameof(Slc)).IsInRange(0.0, 1.0);
            // Needed apart from the range check: that range includes 1.0, and Slc = 1 makes 1 -
            // Slc zero in the normalisation below.
            Condition.Requires(Slc, nameof(Slc)).IsLessThan(1.0);
            Func<double, double> krc = (sg) =>
            {
                // k is the normalised liquid share: 1 at sg = 0 and 0 at sg = 1 - Slc; example Slc
                // 0.2, sg 0.4 gives k = 0.5.
                var k = 1.0 - sg / (1.0 - Slc);
                // At k = 1 the cubic sums to 0.9976, so the end point stays just below 1 before
                // clamping.
                var Krc = 0.1194373 * k - 0.08246 * k * k + 0.9606793 * k * k * k;
                Krc = Math.Min(1.0, Krc);
                Krc = Math.Max(0.0, Krc);
                return Krc;
            };
            var result = RelPermHelper.KrogFullCurveInGasOil(Sg, Slc, krc);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }

        /// <summary>
        /// Function for calculating Kg
        /// </summary>
        /// <param name="Sg">The saturation of gas</param>
        /// <param name="Sgc">The gas saturation at the critical point</param>
        /// <param name="Slc">The liquid saturation at the critical point</param>
        /// <returns>Rerlative permeability Krc</returns>
        public static double KrgIKGasCond(double Sg, double Sgc, double Slc)
        {
            Condition.Requires(Sg, nameof(Sg)).IsInRange(0.0, 1.0);
            Condition.Requires(Sgc, nameof(Sgc)).IsInRange(0.0, 1.0);
            Condition.Requires(Slc, nameof(Slc)).IsInRange(0.0, 1.0);
            // Sgc + Slc below 1 keeps the normalising denominator 1 - (Sgc + Slc) positive.
            Condition.Requires(Sgc + Slc, nameof(Sgc) + " + " + nameof(Slc)).IsLessThan(1.0);
            Func<double, double> krc = (sg) =>
            {
                // k is negative for sg below Sgc; Math.Pow with the fractional exponents 1.2 and
                // 0.9 then yields NaN.
                var k = (sg - Sgc) / (1.0 - (Sgc + Slc));
                var Krc = 3.33929676 * Math.Pow(k, 1.2) + 6.75670631 * Math.Pow(k, 0.9) *
                    Math.Pow(Slc, 1.2) - 20.926791 * k * Slc * Slc * Sgc + 101.654474 * k * Math.Pow(Sgc, 4) -
                    7.3835856 * Math.Pow(Slc, 0.5) * k;
                Krc = Math.Min(1.0, Krc);
                Krc = Math.Max(0.0, Krc);
                return Krc;
            };
            var result = RelPermHelper.KrgFullCurveInGasOil(Sg, Sgc, Slc, krc);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }
    }
}
