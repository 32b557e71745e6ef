using Conditions;
using System;

namespace Mimebex.SCAL.LegacyCode
{
    /// <summary>
    /// Marked obsolete with error set to true, so any call site fails to compile; the formulas stay
    /// only for reference.
    /// </summary>
    [Obsolete("", true)]
    public static class Honarpour
    {
        /// <summary>
        /// Function for calculating KroKrw based - Sand - Wettability: Water Wet.
        /// </summary>
        /// <param name="Sw">The saturation of Water</param>
        /// <param name="Swi">The saturation of Water initial</param>
        /// <param name="Sorw">The saturation of residual oil</param>
        /// <returns>Rerlative permeability Kr</returns>
        public static double KrwHonarpourSandWaterWet(double Sw, double Swi, double Sorw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(0.0, 1.0);
            Condition.Requires(Swi, nameof(Swi)).IsInRange(0.0, 1.0);
            Condition.Requires(Sorw, nameof(Sorw)).IsInRange(0.0, 1.0);
            // Swi + Sorw must be below 1 because every normalised term divides by 1 - Swi - Sorw;
            // equal to 1 would divide by zero.
            Condition.Requires(Swi + Sorw, nameof(Swi) + " + " + nameof(Sorw)).IsLessThan(1.0);

            // The lambda gives only the raw correlation; RelPermHelper decides where on the
            // saturation range it applies and how the ends are extended.
            Func<double, double> krw = (sw) =>
            {
                // The second term normalises sw - Sorw rather than sw - Swi; with a fractional
                // exponent 2.9, a negative base gives NaN from Math.Pow.
                var Krw = 0.035388 * (sw - Swi) / (1 - Swi - Sorw)
                    - 0.010874 * Math.Pow((sw - Sorw) / (1 - Swi - Sorw), 2.9)
                    + 0.565568 * Math.Pow(sw, 3.6) * (sw - Swi);
                // Clamp to 0..1 inside the lambda so the helper only ever sees a valid Kr,
                // whatever the polynomial does outside its fitted range.
                Krw = Math.Max(Krw, 0.0);
                Krw = Math.Min(Krw, 1.0);
                return Krw;
            };
            // The full curve helper receives the clamped lambda plus the end points, so the
            // Ensures below checks the extended value, not just the correlation.
            var result = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, krw);
            // Postcondition: result must lie in 0..1; with the clamp in the lambda this only fails
            // if the helper itself returns something outside that range.
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }

        /// <summary>
        /// Function for calculating KroKrw based - Sand - Wettability: Intermediate Wet.
        /// </summary>
        /// <param name="Sw">The saturation of Water</param>
        /// <param name="Swi">The saturation of Water initial</param>
        /// <param name="Sorw">The saturation of residual oil</param>
        /// <param name="porosity">The porosity of the porous media</param>
        /// <returns>Rerlative permeability Kr</returns>
        public static double KrwHonarpourSandInterWet(double Sw, double Swi, double Sorw, double porosity)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(0.0, 1.0);
            Condition.Requires(Swi, nameof(Swi)).IsInRange(0.0, 1.0);
            Condition.Requires(Sorw, nameof(Sorw)).IsInRange(0.0, 1.0);
            Condition.Requires(porosity, nameof(porosity)).IsInRange(0.0, 1.0);
            Condition.Requires(Swi + Sorw, nameof(Swi) + " + " + nameof(Sorw)).IsLessThan(1.0);
            Func<double, double> krw = (sw) =>
            {
                // Exponent 1.91 is fractional, so sw below Swi gives a negative base and NaN;
                // Math.Max does not turn NaN into 0.
                var Krw = 1.5814 * Math.Pow((sw - Swi) / (1.0 - Swi), 1.91)
                    - 0.58617 * (sw - Sorw) * (sw - Swi) / (1.0 - Swi - Sorw)
                    - 1.2584 * porosity * (1.0 - Swi) * (sw - Swi);
                Krw = Math.Max(Krw, 0.0);
                Krw = Math.Min(Krw, 1.0);
                return Krw;
            };
            var result = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, krw);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }

        /// <summary>
        /// Function for calculating KroKrw based - Carbonate - Wettability: Water Wet.
        /// </summary>
        /// <param name="Sw">The saturation of Water</param>
        /// <param name="Swi">The saturation of Water initial</param>
        /// <param name="Sorw">The saturation of residual oil</param>
        /// <param name="porosity">The porosity of the porous media</param>
        /// <param name="K">The permeability, []</param>
        /// <returns>Rerlative permeability Kr</returns>
        public static double KrwHonarpourCarbWaterWet(double Sw, double Swi, double Sorw, double porosity, double K)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(0.0, 1.0);
            Condition.Requires(Swi, nameof(Swi)).IsInRange(0.0, 1.0);
            Condition.Requires(Sorw, nameof(Sorw)).IsInRange(0.0, 1.0);
            Condition.Requires(porosity, nameof(porosity)).IsInRange(0.0, 1.0);
            // K must be strictly positive because the formula raises 1 / K to 0.43; K = 0 would
            // give infinity.
            Condition.Requires(K, nameof(K)).IsGreaterThan(0.0);
            Condition.Requires(Swi + Sorw, nameof(Swi) + " + " + nameof(Sorw)).IsLessThan(1.0);
            Func<double, double> krw = (sw) =>
            {
                // Porosity 0 passes the range check but makes Math.Pow(porosity, 2.15) zero, so
                // this term divides by zero.
                var Krw = 0.0020525 * (sw - Swi) / Math.Pow(porosity, 2.15)
                    - 0.051371 * (sw - Swi) * Math.Pow(1.0 / K, 0.43);
                Krw = Math.Max(Krw, 0.0);
                Krw = Math.Min(Krw, 1.0);
                return Krw;
            };
            var result = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, krw);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }

        /// <summary>
        /// Function for calculating KroKrw based - Carbonate - Wettability: Intermediate Wet.
        /// </summary>
        /// <param name="Sw">The saturation of Water</param>
        /// <param name="Swi">The saturation of Water initial</param>
        /// <param name="Sorw">The saturation of residual oil</param>
        /// <returns>Rerlative permeability Kr</returns>
        public static double KrwHonarpourCarbInterWet(double Sw, double Swi, double Sorw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(0.0, 1.0);
            Condition.Requires(Swi, nameof(Swi)).IsInRange(0.0, 1.0);
            Condition.Requires(Sorw, nameof(Sorw)).IsInRange(0.0, 1.0);
            Condition.Requires(Swi + Sorw, nameof(Swi) + " + " + nameof(Sorw)).IsLessThan(1.0);
            Func<double, double> krw = (sw) =>
            {
                // Both higher terms normalise by 1 - Swi - Sorw, and the check above keeps that
                // denominator positive.
                var Krw = 0.29986 * (sw - Swi) / (1.0 - Swi)
                    - 0.32797 * Math.Pow((sw - Sorw) / (1.0 - Swi - Sorw), 2.0) * (sw - Swi)
                    + 0.413259 * Math.Pow((sw - Sorw) / (1.0 - Swi - Sorw), 4.0);
                Krw = Math.Max(Krw, 0.0);
                Krw = Math.Min(Krw, 1.0);
                return Krw;
            };
            var result = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, krw);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }

        /// <summary>
        /// Function for calculating KroKrw based - Sand - Wettability: Any Wet.
        /// </summary>
        /// <param name="Sw">The saturation of Water</param>
        /// <param name="Swi">The saturation of Water initial</param>
        /// <param name="Sorw">The saturation of residual oil</param>
        /// <param name="porosity">The porosity of the porous media</param>
        /// <returns>Rerlative permeability Kr</returns>
        public static double KrowHonarpourSandAnyWet(double Sw, double Swi, double Sorw, double porosity)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(0.0, 1.0);
            Condition.Requires(Swi, nameof(Swi)).IsInRange(0.0, 1.0);
            Condition.Requires(Sorw, nameof(Sorw)).IsInRange(0.0, 1.0);
            Condition.Requires(porosity, nameof(porosity)).IsInRange(0.0, 1.0);
            Condition.Requires(Swi + Sorw, nameof(Swi) + " + " + nameof(Sorw)).IsLessThan(1.0);

            Func<double, double> krow = (sw) =>
            {
                // This is an oil curve, so it falls as sw rises; the helper Krow variant handles
                // the ends in oil-water terms.
                var Krow = 0.76067 * Math.Pow(((1.0 - sw) / (1.0 - Swi) - Sorw) / (1.0 - Sorw), 1.8)
                        * Math.Pow((1.0 - sw - Sorw) / (1.0 - Swi - Sorw), 2.0)
                        + 2.6318 * porosity * (1.0 - Sorw) * (1.0 - sw - Sorw);
                Krow = Math.Max(Krow, 0.0);
                Krow = Math.Min(Krow, 1.0);
                return Krow;
            };
            var result = RelPermHelper.KrowFullCurveInOilWater(Sw, Swi, Sorw, krow);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }

        /// <summary>
        /// Function for calculating KroKrw based - Carbonate - Wettability: Any Wet.
        /// </summary>
        /// <param name="Sw">The saturation of Water</param>
        /// <param name="Swi">The saturation of Water initial</param>
        /// <param name="Sorw">The saturation of residual oil</param>
        /// <returns>Rerlative permeability Kr</returns>
        public static double KrowHonarpourCarbAnyWet(double Sw, double Swi, double Sorw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(0.0, 1.0);
            Condition.Requires(Swi, nameof(Swi)).IsInRange(0.0, 1.0);
            Condition.Requires(Sorw, nameof(Sorw)).IsInRange(0.0, 1.0);
            Condition.Requires(Swi + Sorw, nameof(Swi) + " + " + nameof(Sorw)).IsLessThan(1.0);
            Func<double, double> krow = (sw) =>
            {
                // At sw = 1 - Swi the squared factor is 1, so the value is 1.2624 * (1 - Swi -
                // Sorw) / (1 - Sorw) before clamping.
                var Krow = 1.2624 * (1.0 - sw - Sorw) / (1.0 - Sorw)
                        * Math.Pow((1.0 - sw - Sorw) / (1.0 - Swi - Sorw), 2.0);
                Krow = Math.Max(Krow, 0.0);
                Krow = Math.Min(Krow, 1.0);
                return Krow;
            };
            var result = RelPermHelper.KrowFullCurveInOilWater(Sw, Swi, Sorw, krow);
            Condition.Ensures(result, nameof(result)).IsInRange(0.0, 1.0);

            return result;
        }
    }
}
