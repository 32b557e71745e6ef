/*
 * Evaluates Krow and Krw curves of water saturation whose endpoint values and shape exponents are
 * supplied by the caller rather than fixed. Both methods validate inputs, normalize saturation
 * between Swi and 1 - Sorw, pass the closure to RelPermHelper, and check that the result lies in
 * [0, 1].
 */
using Conditions;
using System;

namespace Mimebex.SCAL.LegacyCode
{
    [Obsolete("", true)]
    public static class LET
    {
        public static double KrowLET(double Sw, double Swi, double Sorw, double KrowSwi, double Lo, double Eo, double To)
        {
            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            KrowSwi.Requires(nameof(KrowSwi)).IsInRange(0, 1);
            Lo.Requires(nameof(Lo)).IsGreaterThan(0);
            Eo.Requires(nameof(Eo)).IsGreaterThan(0);
            To.Requires(nameof(To)).IsGreaterThan(0);

            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculate = sw =>
            {
                var sonorm = (sw - Swi) / (1 - Swi - Sorw);
                // At sonorm = 0 this gives KrowSwi * 1 / (1 + 0) = KrowSwi, and at sonorm = 1 it
                // gives 0, with Lo, Eo and To shaping the curve between.
                return KrowSwi * Math.Pow((1 - sonorm), Lo) /
                       (Math.Pow(1 - sonorm, Lo) + Eo * Math.Pow(sonorm, To));
            };

            var value = RelPermHelper.KrowFullCurveInOilWater(Sw, Swi, Sorw, calculate);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }

        public static double KrwLET(double Sw, double Swi, double Sorw, double KrwSorw, double Lw, double Ew, double Tw)
        {

            Sw.Requires(nameof(Sw)).IsInRange(0, 1);
            Swi.Requires(nameof(Swi)).IsInRange(0, 1);
            Sorw.Requires(nameof(Sorw)).IsInRange(0, 1);
            KrwSorw.Requires(nameof(KrwSorw)).IsInRange(0, 1);
            Lw.Requires(nameof(Lw)).IsGreaterThan(0);
            Ew.Requires(nameof(Ew)).IsGreaterThan(0);
            Tw.Requires(nameof(Tw)).IsGreaterThan(0);

            (Swi + Sorw).Requires($"{nameof(Swi)} + {nameof(Sorw)}").IsLessThan(1);

            Func<double, double> calculate = sw =>
            {
                var sonorm = (sw - Swi) / (1 - Swi - Sorw);
                // The mirror image of the Krow form: 0 at sonorm = 0 and KrwSorw at sonorm = 1,
                // with positive Lw, Ew and Tw keeping the denominator above zero across that
                // range.
                return KrwSorw * Math.Pow(sonorm, Lw) / (Math.Pow(sonorm, Lw) + Ew * Math.Pow(1 - sonorm, Tw));
            };

            var value = RelPermHelper.KrwFullCurveInOilWater(Sw, Swi, Sorw, calculate);

            value.Ensures("result").IsInRange(0, 1);

            return value;
        }
    }
}
