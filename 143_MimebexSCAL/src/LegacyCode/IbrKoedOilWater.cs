/*
 * Evaluates fixed-coefficient correlations that turn a water saturation Sw into a Krow or Krw
 * value between 0 and 1. There is one Krow and one Krw method per name suffix. Each method runs
 * the same steps in order: Conditions preconditions throw on out-of-range input, then a closure
 * maps a saturation to Sonorm = (sw - Swi) / (1 - Swi - Sorw) and clamps its correlation to [0,
 * 1]. RelPermHelper then receives Sw, Swi, Sorw and that closure, and an Ensures postcondition
 * checks what it returns. The Krw methods that also take Swc, K and porosity mix those into the
 * correlation, while the rest depend on saturations only, and the methods keep no shared state.
 */
using Conditions;
using System;

namespace Mimebex.SCAL.LegacyCode
{
    /// <summary>
    /// Setting the attribute's error flag to true makes any reference to this class a compile-time
    /// error rather than a warning.
    /// </summary>
    [Obsolete("", true)]
    public static class IbrKoedOilWater
    {
        /// <summary>
        /// Krow from a quartic in Sonorm: it gives 1 at Sonorm = 0, and at Sonorm = 1 it gives 1 -
        /// 2.1529 + 0.6389135 + 1.4345325 - 0.919704 ≈ 0.00084.
        /// </summary>
        public static double KrowIKSandStrongWaterWet(double Sw, double Swi, double Sorw)
        {
            // Each check throws before any arithmetic runs. The later Swi + Sorw < 1 check keeps
            // the Sonorm denominator 1 - Swi - Sorw positive.
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                // Example: Swi = 0.2, Sorw = 0.3 and sw = 0.45 give (0.45 - 0.2) / 0.5 = 0.5, so
                // Sonorm runs from 0 to 1 as sw goes from Swi to 1 - Sorw.
                var Sonorm = (sw - Swi) / (1 - Swi - Sorw);
                var result = 1 - 2.1529 * Sonorm + 0.6389135 * Math.Pow(Sonorm, 2) + 1.4345325 * Math.Pow(Sonorm, 3) -
                       0.919704 * Math.Pow(Sonorm, 4);
                // The clamp keeps the closure's output in [0, 1] wherever the polynomial would
                // leave that range.
                return Math.Min(Math.Max(result, 0), 1);
            };

            // The closure is not called here; RelPermHelper.KrowFullCurveInOilWater receives it
            // together with Sw, Swi and Sorw, and its return becomes the candidate result.
            var value = RelPermHelper.KrowFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            // Postcondition: this throws if the helper's value falls outside [0, 1], so a caller
            // never receives a value beyond that range.
            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        /// <summary>
        /// Krw from Sonorm combined with rock terms: Swc, which must lie between 0 and Swi, plus K
        /// and porosity.
        /// </summary>
        public static double KrwIKSandStrongWaterWet(double Sw, double Swi, double Swc, double Sorw, double K, double porosity)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Swc.Requires(nameof(Swc)).IsInRange(0, Swi);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            porosity.Requires(nameof(porosity)).IsInRange(0, 1);
            // K must be positive so that Math.Log(K) in the closure is defined; for K below 1 the
            // log is negative, and the final 0.01375097 * Sonorm * Math.Log(K) term then
            // subtracts.
            K.Requires(nameof(K)).IsGreaterThan(0);

            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var Sonorm = (sw - Swi) / (1 - Swi - Sorw);
                // Every term carries a power of Sonorm, so the correlation is 0 at Sonorm = 0.
                var result = 0.09101641 * Math.Pow(Sonorm, 1.5) - 0.18414 * Math.Pow(porosity, 0.5) * Math.Pow(Sonorm, 1.4) -
                       0.000162 * Sonorm * K * Math.Pow(Swc, 2.6) - 1.1810913 * Math.Pow(Sorw, 3) * Math.Pow(Sonorm, 1.5) +
                       0.06493367 * Math.Pow(Sorw, 5) * Math.Pow(Sonorm, 2.5) / porosity + 2.12270704 * Math.Pow(porosity, 6) * Sonorm + 0.01375097 * Sonorm * Math.Log(K);

                // Sums made negative by the subtracted Sorw and Swc terms come back as 0.
                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        /// <summary>
        /// Cubic Krow correlation: it gives 1 at Sonorm = 0, and 1 - 0.7233267 - 1.7720584 +
        /// 1.50407908 ≈ 0.0087 at Sonorm = 1.
        /// </summary>
        public static double KrowIKCarbStrongWaterWet(double Sw, double Swi, double Sorw)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var Sonorm = (sw - Swi) / (1 - Swi - Sorw);
                var result = 1 - 0.7233267 * Sonorm - 1.7720584 * Math.Pow(Sonorm, 2) + 1.50407908 * Math.Pow(Sonorm, 3);
                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrowFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        /// <summary>
        /// Same validation as the other rock-property Krw methods; the correlation below uses Sorw
        /// and Swc as well as Sonorm.
        /// </summary>
        public static double KrwIKCarbStrongWaterWet(double Sw, double Swi, double Swc, double Sorw, double K, double porosity)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Swc.Requires(nameof(Swc)).IsInRange(0, Swi);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            porosity.Requires(nameof(porosity)).IsInRange(0, 1);
            K.Requires(nameof(K)).IsGreaterThan(0);

            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var Sonorm = (sw - Swi) / (1 - Swi - Sorw);
                // Example: Sorw = 0.3, Swc = 0 and Sonorm = 1 give 0.085450446 - 0.0324527 +
                // 0.071113168 ≈ 0.124. With Sorw = 0 and Sonorm = 0.01 the linear negative term
                // wins, giving ≈ -0.00025, which is clamped to 0.
                var result = 0.28483482 * Sorw * Sonorm - 0.0324527 * Sonorm + 0.071113168 * Math.Pow(Sonorm, 1.5) -
                       2.2461759 * Swc * Math.Pow(Sorw, 1.7) * Math.Pow(Sonorm, 2);

                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        /// <summary>
        /// Krow correlation with a fractional Sonorm^1.6 term; at Sonorm = 1 it gives 1 - 3.090996
        /// + 2.8670229 - 0.768952 ≈ 0.0071.
        /// </summary>
        public static double KrowIKSandWaterWet(double Sw, double Swi, double Sorw)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var Sonorm = (sw - Swi) / (1 - Swi - Sorw);
                var result = 1 - 3.090996 * Sonorm + 2.8670229 * Math.Pow(Sonorm, 1.6) - 0.768952 * Math.Pow(Sonorm, 2);
                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrowFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        /// <summary>
        /// Nine-term Krw correlation in which Math.Log(K) appears twice, once inside a tenth power
        /// with Swc.
        /// </summary>
        public static double KrwIKSandWaterWet(double Sw, double Swi, double Swc, double Sorw, double K, double porosity)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Swc.Requires(nameof(Swc)).IsInRange(0, Swi);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            porosity.Requires(nameof(porosity)).IsInRange(0, 1);
            K.Requires(nameof(K)).IsGreaterThan(0);

            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                // s is the same normalized saturation the other closures call Sonorm.
                var s = (sw - Swi) / (1 - Swi - Sorw);
                var result =
                    0.22120304 * Math.Pow(s, 1.6)
                    + 0.24933592 * Math.Pow(Sorw, 2) * Math.Pow(s, 3) / porosity
                    + 21.370925 * Math.Pow(s, 2) * Math.Pow(Sorw, 5)
                    + 83.491972 * Math.Pow(porosity, 4) * Math.Pow(s, 5) * Math.Pow(Sorw, 1.5)
                    - 0.4562939 * Math.Pow(Swc, 3) * Math.Pow(s, 4)
                    + 1161.07198 * Math.Pow(Math.Pow(porosity, 2) * Swc * Sorw * s, 2)
                    - 8.7866012 * Math.Pow(Sorw, 3) * Math.Pow(s, 2.3)
                    + 0.00000578 * Math.Pow(s, 3) * Math.Pow(Swc * Math.Log(K), 10) * Math.Pow(1 - Sorw, 0.4)
                    - 12.841061 * Math.Pow(s, 2) * Math.Pow(Math.Log(K) * Swc, 3) * Math.Pow(porosity, 6);

                // Several terms are subtracted, so large Sorw or Swc can push the sum below 0, and
                // it is clamped there.
                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        /// <summary>
        /// Cubic Krow correlation; at Sonorm = 1 it gives 1 - 2.65253 + 2.4720911 - 0.814367 ≈
        /// 0.0052.
        /// </summary>
        public static double KrowIKCarbWaterWet(double Sw, double Swi, double Sorw)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var Sonorm = (sw - Swi) / (1 - Swi - Sorw);
                var result = 1 - 2.65253 * Sonorm + 2.4720911 * Math.Pow(Sonorm, 2) - 0.814367 * Math.Pow(Sonorm, 3);

                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrowFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        /// <summary>
        /// Krw correlation mixing Sonorm powers with Swc, Sorw, porosity and Math.Log(K).
        /// </summary>
        public static double KrwIKCarbWaterWet(double Sw, double Swi, double Swc, double Sorw, double K, double porosity)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Swc.Requires(nameof(Swc)).IsInRange(0, Swi);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            porosity.Requires(nameof(porosity)).IsInRange(0, 1);
            K.Requires(nameof(K)).IsGreaterThan(0);

            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                // so is the normalized saturation, computed exactly as Sonorm in the other
                // closures.
                var so = (sw - Swi) / (1 - Swi - Sorw);
                var result = 0.1163954 * Math.Pow(so, 4)
                       + 2.66958338 * Math.Pow(so, 0.8) * Math.Pow(Swc * Sorw, 2)
                       + 0.47536676 * so * Math.Pow(Swc * Math.Log(K), 2)
                       - 0.3912824 * so * Math.Pow(Swc * Math.Log(K), 3)
                       + 752.014909 * Math.Pow(Swc * so, 2) * Math.Pow(porosity, 3)
                       - 398.40214 * Math.Pow(porosity, 2.5) * Math.Pow(Swc, 2) * Math.Pow(so, 2.2)
                       - 152.43629 * Math.Pow(porosity*Sorw, 3) * Math.Pow(so, 2.7)
                       + 0.22964285 * Math.Pow(Sorw, 0.5) * so;

                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        public static double KrowIKSandInterWet(double Sw, double Swi, double Sorw)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var Sonorm = (sw - Swi) / (1 - Swi - Sorw);
                // At Sonorm = 1 this gives 1 - 2.985766 + 3.1548084 - 1.171486 ≈ -0.0024, which
                // the clamp below returns as 0.
                var result = 1 - 2.985766 * Sonorm + 3.1548084 * Math.Pow(Sonorm, 2) - 1.171486 * Math.Pow(Sonorm, 3);

                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrowFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        /// <summary>
        /// Krw from saturations only, using no rock properties, so Swc, K and porosity are absent
        /// from the checks.
        /// </summary>
        public static double KrwIKSandInterWet(double Sw, double Swi, double Sorw)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var Sonorm = (sw - Swi) / (1 - Swi - Sorw);
                // At Sonorm = 1 this gives 0.2441795 - 0.355058 + 0.5117625 ≈ 0.402.
                var result = 0.2441795 * Sonorm - 0.355058 * Math.Pow(Sonorm, 2) + 0.5117625 * Math.Pow(Sonorm, 3);
                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        public static double KrowIKCarbInterWet(double Sw, double Swi, double Sorw)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var Sonorm = (sw - Swi) / (1 - Swi - Sorw);
                // Large alternating coefficients nearly cancel; at Sonorm = 1 the sum is 1 -
                // 4.985409 + 21.322192 - 29.04644 + 11.723526 ≈ 0.0139.
                var result = 1 - 4.985409 * Sonorm + 21.322192 * Math.Pow(Sonorm, 2) - 29.04644 * Math.Pow(Sonorm, 2.5) +
                       11.723526 * Math.Pow(Sonorm, 3);

                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrowFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        /// <summary>
        /// Krw correlation in which K enters through Math.Log(K) in three terms, alongside Swc,
        /// Sorw and porosity.
        /// </summary>
        public static double KrwIKCarbInterWet(double Sw, double Swi, double Swc, double Sorw, double K, double porosity)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Swc.Requires(nameof(Swc)).IsInRange(0, Swi);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            porosity.Requires(nameof(porosity)).IsInRange(0, 1);
            K.Requires(nameof(K)).IsGreaterThan(0);

            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var so = (sw - Swi) / (1 - Swi - Sorw);
                // The -0.0589939 * so term alone is negative, so with Swc and Sorw near 0 small so
                // values give a negative sum that is clamped to 0.
                var result = 0.46689293 * Math.Log(K) * Swc * so - 0.0589939 * so
                    - 0.1938748 * so * Math.Pow(porosity, 1.5) * Math.Pow(Sorw * Math.Log(K), 2)
                    + 0.24253563 * Math.Pow(so, 3) - 0.195414 * Math.Pow(so, 0.9) * Math.Pow(Swc * Math.Log(K), 2)
                    + 66.6228413 * porosity * Sorw * so * Math.Pow(Swc, 2) - 111.26159 * Math.Pow(porosity, 1.5) * Math.Pow(Swc * so, 2.5) +
                    125.291504 * so * Math.Pow(Sorw, 2.5) * Math.Pow(porosity, 3);

                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        public static double KrowIKSandOilWet(double Sw, double Swi, double Sorw)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var Sonorm = (sw - Swi) / (1 - Swi - Sorw);
                // At Sonorm = 1 this gives 1 - 3.254725 + 3.8176666 - 1.563216 ≈ -0.00027,
                // returned as 0 after clamping.
                var result = 1 - 3.254725 * Sonorm + 3.8176666 * Math.Pow(Sonorm, 2) - 1.563216 * Math.Pow(Sonorm, 3);

                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrowFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        public static double KrwIKSandOilWet(double Sw, double Swi, double Sorw)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var s = (sw - Swi) / (1 - Swi - Sorw);
                // Saturation-only Krw; at s = 1 it gives 0.3643225 - 0.7458182 + 1.06090802 ≈
                // 0.679.
                var result = 0.3643225 * s - 0.7458182 * Math.Pow(s, 2) + 1.06090802 * Math.Pow(s, 3);
                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        public static double KrowIKCarbOilWet(double Sw, double Swi, double Sorw)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var Sonorm = (sw - Swi) / (1 - Swi - Sorw);
                // Coefficients up to about 207 largely cancel; at Sonorm = 1 the sum is ≈ 0.0054,
                // while intermediate Sonorm values rely on the clamp to stay within [0, 1].
                var result = 1 - 8.6102768 * Sonorm + 87.9417721 * Math.Pow(Sonorm, 2) - 207.03656 * Math.Pow(Sonorm, 2.5) +
                       187.099163 * Math.Pow(Sonorm, 3) - 60.388661 * Math.Pow(Sonorm, 3.5);

                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrowFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        public static double KrwIKCarbOilWet(double Sw, double Swi, double Swc, double Sorw, double K, double porosity)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Swc.Requires(nameof(Swc)).IsInRange(0, Swi);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            porosity.Requires(nameof(porosity)).IsInRange(0, 1);
            K.Requires(nameof(K)).IsGreaterThan(0);

            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculation = sw =>
            {
                var s = (sw - Swi) / (1 - Swi - Sorw);
                // The s^0.4 and s^0.5 terms rise steeply just above s = 0, and the subtracted
                // porosity, Sorw and Swc terms can drive the sum negative, in which case it is
                // clamped to 0.
                var result = 0.2178721 * Math.Pow(s, 0.4)
                    + 0.00536612 * Math.Pow(Math.Log(K), 2) * Math.Pow(s, 0.5)
                    - 9.7494266 * Math.Pow(s, 0.7) * Math.Pow(Sorw * Swc, 2)
                    - 5.1295364 * s * porosity * Math.Pow(Sorw, 2)
                    - 4.5717726 * porosity * Math.Pow(s, 0.5) * Math.Pow(Swc, 2)
                    + 0.57604803 * Math.Pow(s, 1.5);

                return Math.Min(Math.Max(result, 0), 1);
            };

            var value = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, calculation);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }
    }
}
