using Conditions;
using System;

namespace Mimebex.SCAL.LegacyCode
{
    [Obsolete("", true)]
    public static class IbrKoedGasWater
    {
        /// <summary>
        /// Function for calculating Kg - Sand
        /// </summary>
        /// <param name="Sg">The saturation of gas</param>
        /// <param name="Sgc">The gas saturation at the critical point</param>
        /// <param name="Slc">The liquid saturation at the critical point</param>
        /// <returns>Rerlative permeability Krc</returns>
        public static double KrgwIKGasWater(double Sg, double Sgc, double Slc)
        {
            Condition.Requires(Sg, nameof(Sg)).IsInRange(0.0, 1.0);
            Condition.Requires(Sgc, nameof(Sgc)).IsInRange(0.0, 1.0);
            Condition.Requires(Slc, nameof(Slc)).IsInRange(0.0, 1.0);
            // Keeps 1 - (Sgc + Slc) above zero for the normalisation of k.
            Condition.Requires(Sgc + Slc, nameof(Sgc) + " + " + nameof(Slc)).IsLessThan(1.0);

            Func<double, double> kr = (sg) =>
            {
                var k = (sg - Sgc) / (1.0 - (Sgc + Slc));
                // At k = 1 the quintic sums to about 1.0013, so the clamp matters even at the end
                // point.
                var Kr = 1.3046802 * k - 8.159598 * k * k + 25.50978 * k * k * k - 31.53754 * k * k * k * k +
                13.883828 * k * k * k * k * k;
                // The second Min and Max pair repeats the first and has no further effect on the
                // value.
                Kr = Math.Min(1.0, Kr);
                Kr = Math.Max(0.0, Kr);
                Kr = Math.Min(1.0, Kr);
                Kr = Math.Max(0.0, Kr);
                return Kr;
            };
            var result = RelPermHelper.KrgFullCurveInGasWater(Sg, Sgc, Slc, kr);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }

        /// <summary>
        /// Function for calculating Krw - Sand
        /// </summary>
        /// <param name="Sg">The saturation of gas</param>
        /// <param name="Sgc">The gas saturation at the critical point</param>
        /// <param name="Swc">The irreducible water saturation</param>
        /// <param name="K">The permeability, []</param>
        /// <param name="Slc">The liquid saturation at the critical point</param>
        /// <param name="porosity">The porosity in rock</param>
        /// <returns>Rerlative permeability Krc</returns>
        public static double KrwIKGasWater(double Sg, double Sgc, double Swc, double Slc, double porosity, double K)
        {
            Condition.Requires(Sg, nameof(Sg)).IsInRange(0.0, 1.0);
            Condition.Requires(Sgc, nameof(Sgc)).IsInRange(0.0, 1.0);
            Condition.Requires(Swc, nameof(Swc)).IsInRange(0.0, Slc);
            Condition.Requires(Slc, nameof(Slc)).IsInRange(0.0, 1.0);
            Condition.Requires(porosity, nameof(porosity)).IsInRange(0.0, 1.0);
            // K must be positive because Math.Log(K) is taken; K below 1 makes the log negative
            // and flips the sign of that term.
            Condition.Requires(K, nameof(K)).IsGreaterThan(0.0);

            Func<double, double> krc = (sg) =>
            {
                // The water curve uses the liquid-side k, which falls from 1 at sg = 0 to 0 at sg
                // = 1 - Slc.
                var k = 1.0 - sg / (1.0 - Slc);
                var Krc = 0.94555376 * k - 1.2967293 * Math.Pow(k, 1.7) + 1.69592185 * Math.Pow(k, 3.0) - 0.0424518 * Sgc *
                Math.Pow(Math.Log(K), 3.0) * Math.Pow(k, 5.0) - 145.83028 * Math.Pow(Swc, 1.5) *
                Math.Pow(porosity * k, 2.0) + 0.02764389 * Swc * porosity * Math.Pow(K * Sgc, 2.0) *
                Math.Pow(k, 4.0);

                Krc = Math.Min(1.0, Krc);
                Krc = Math.Max(0.0, Krc);
                return Krc;
            };
            var result = RelPermHelper.KrwFullCurveInGasWater(Sg, Sgc, Slc, krc);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }
    }
}
