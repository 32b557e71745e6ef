using Conditions;
using System;

namespace Mimebex.SCAL.LegacyCode
{
    [Obsolete("", true)]
    public static class IbrKoedGasOil
    {
        #region Oil
        /// <summary>
        /// Function for calculating Kro - Sand
        /// </summary>
        /// <param name="Sg">The saturation of gas</param>
        /// <param name="Slc">The liquid saturation at the critical point</param>
        /// <returns>Rerlative permeability Krc</returns>
        public static double KrogIKGasOilSand(double Sg, double Slc)
        {
            Condition.Requires(Sg, nameof(Sg)).IsInRange(0.0, 1.0);
            Condition.Requires(Slc, nameof(Slc)).IsInRange(0.0, 1.0);
            // The range check alone lets Slc reach 1.0, which would divide by zero in the
            // normalisation.
            Condition.Requires(Slc, nameof(Slc)).IsLessThan(1.0);
            Func<double, double> krc = (sg) =>
            {
                var k = 1.0 - sg / (1.0 - Slc);
                // At k = 1 the quintic sums to about 0.9949, so the curve ends near 1 before
                // clamping.
                var Krc = 0.1599039 * k - 1.045545 * Math.Pow(k, 2.0) + 4.0843698 * Math.Pow(k, 3.0) -
                    5.414161 * Math.Pow(k, 4.0) + 3.2103149 * Math.Pow(k, 5.0);
                Krc = Math.Min(1.0, Krc);
                Krc = Math.Max(0.0, Krc);
                return Krc;
            };
            var result = RelPermHelper.KrogFullCurveInGasOil(Sg, Slc, krc);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }

        /// <summary>
        /// Function for calculating Kg - Sand
        /// </summary>
        /// <param name="Sg">The saturation of gas</param>
        /// <param name="Sgc">The gas saturation at the critical point</param>
        /// <param name="Sorg">The irreducible oil saturation</param>
        /// <param name="Swc">The irreducible water saturation</param>
        /// <param name="Slc">The liquid saturation at the critical point</param>
        /// <param name="porosity">The porosity in rock</param>
        /// <returns>Rerlative permeability Krc</returns>
        public static double KrgIKGasOilSand(double Sg, double Sgc, double Sorg, double Swc, double Slc, double porosity)
        {
            Condition.Requires(Sg, nameof(Sg)).IsInRange(0.0, 1.0);
            Condition.Requires(Sgc, nameof(Sgc)).IsInRange(0.0, 1.0);
            // The upper bound Slc is the value passed in, checked before Slc itself is
            // range-checked, so the order does not restrict Slc first.
            Condition.Requires(Sorg, nameof(Sorg)).IsInRange(0.0, Slc);
            Condition.Requires(Swc, nameof(Swc)).IsInRange(0.0, Slc);
            Condition.Requires(Slc, nameof(Slc)).IsInRange(0.0, 1.0);
            // Water and oil left behind together cannot exceed the critical liquid saturation.
            Condition.Requires(Swc + Sorg, nameof(Swc) + " + " + nameof(Sorg)).IsInRange(0.0, Slc);
            Condition.Requires(porosity, nameof(porosity)).IsInRange(0.0, 1.0);
            Func<double, double> krc = (sg) =>
            {
                var k = (sg - Sgc) / (1.0 - (Sgc + Slc));
                // Every term carries k squared, so Krg is zero at sg = Sgc and negative k still
                // gives a non-negative square before the coefficients apply.
                var Krc = 0.9396949 * k * k - 0.774167 * Sorg * k * k - 2.216298 * Swc * k * k +
                1.1628119 * porosity * k * k - 1.248192 * Sgc * k * k;
                Krc = Math.Min(1.0, Krc);
                Krc = Math.Max(0.0, Krc);
                return Krc;
            };
            var result = RelPermHelper.KrgFullCurveInGasOil(Sg, Sgc, Slc, krc);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }

        /// <summary>
        /// Function for calculating Kro - Carboneate
        /// </summary>
        /// <param name="Sg">The saturation of gas</param>
        /// <param name="Slc">The liquid saturation at the critical point</param>
        /// <returns>Rerlative permeability Krc</returns>
        public static double KrogIKGasOilCarb(double Sg, double Slc)
        {
            Condition.Requires(Sg, nameof(Sg)).IsInRange(0.0, 1.0);
            Condition.Requires(Slc, nameof(Slc)).IsInRange(0.0, 1.0);
            Condition.Requires(Slc, nameof(Slc)).IsLessThan(1.0);

            Func<double, double> krc = (sg) =>
            {
                var k = 1.0 - sg / (1.0 - Slc);
                // At k = 1 the coefficients sum to about 0.9966; this degree 6 polynomial can
                // swing outside 0..1 between ends, hence the clamp.
                var Krc = 4.465936 * Math.Pow(k, 2.0) - 0.252752 * k - 22.93637 * Math.Pow(k, 3.0) +
                    53.000956 * Math.Pow(k, 4.0) - 55.19912 * Math.Pow(k, 5.0) + 21.917911 * Math.Pow(k, 6.0);
                Krc = Math.Min(1.0, Krc);
                Krc = Math.Max(0.0, Krc);
                return Krc;
            };
            var result = RelPermHelper.KrogFullCurveInGasOil(Sg, Slc, krc);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }

        /// <summary>
        /// Function for calculating Kg - Carbonate
        /// </summary>
        /// <param name="Sg">The saturation of gas</param>
        /// <param name="Sgc">The gas saturation at the critical point</param>
        /// <param name="Swc">The irreducible water saturation</param>
        /// <param name="Slc">The liquid saturation at the critical point</param>
        /// <param name="porosity">The porosity in rock</param>
        /// <param name="K">The permeability, []</param>
        /// <returns>Rerlative permeability Krc</returns>
        public static double KrgIKGasOilCarb(double Sg, double Sgc, double Swc, double Slc, double porosity, double K)
        {
            Condition.Requires(Sg, nameof(Sg)).IsInRange(0.0, 1.0);
            Condition.Requires(Sgc, nameof(Sgc)).IsInRange(0.0, 1.0);
            // Swc is bounded by Slc as passed in; Slc has not been checked yet at this point.
            Condition.Requires(Swc, nameof(Swc)).IsInRange(0.0, Slc);
            Condition.Requires(Slc, nameof(Slc)).IsInRange(0.0, 1.0);
            Condition.Requires(porosity, nameof(porosity)).IsInRange(0.0, 1.0);
            Condition.Requires(K, nameof(K)).IsGreaterThan(0.0);

            Func<double, double> krc = (sg) =>
            {
                var k = (sg - Sgc) / (1.0 - (Sgc + Slc));
                // K enters linearly, so a large K can drive the second term negative enough for
                // the clamp to return 0.
                var Krc = 0.3296593 * k * k - 0.001723 * K * k * k + 2.0568057 * Swc * k + 1.2314265 * porosity * k * k;
                Krc = Math.Min(1.0, Krc);
                Krc = Math.Max(0.0, Krc);
                return Krc;
            };
            var result = RelPermHelper.KrgFullCurveInGasOil(Sg, Sgc, Slc, krc);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }
        #endregion
    }
}
