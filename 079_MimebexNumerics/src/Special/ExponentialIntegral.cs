/*
 * Evaluates Ei(x) for real x by picking a method by interval: a continued fraction for x < -2.2
 * and for x ≥ 50, a double-double power series on [-2.2, -1.4) and in a narrow window near 0.37, a
 * harmonic-weighted series on the rest of [-1.4, 3.2), a plain double series on [3.2, 6.8), and an
 * expansion about the nearest integer on [6.8, 50). The double-double path rests on the private
 * Pair record and the TwoSum/TwoProd error-free transforms. Add, Mul and Div keep roughly twice
 * double precision, and Ln supplies ln|x| in the same format. The methods share only constants.
 */
using System;

namespace Mimebex.Numerics.Special
{
    /// <summary>
    /// Exponential integral special functions.
    /// </summary>
    public static class ExponentialIntegral
    {
        /// <summary>
        /// Relative stopping tolerance for ContinuedFraction and PowerSeries; for iterates of
        /// moderate size the product with this factor is subnormal, so those loops effectively run
        /// until successive values compare equal.
        /// </summary>
        private const double FixedPointFloor = 5e-323;

        // Argument-addition tolerance scale, ten times the floating-point epsilon.
        private const double ArgumentAdditionFloor = 2.220446049250313e-15;

        // Interval boundaries for method selection.
        private const double ContinuedFractionBelow = -2.2;
        private const double PreciseSeriesBelow = -1.4;
        /// <summary>
        /// RootWindowLow and RootWindowHigh bracket the positive zero of Ei (near 0.3725), where γ,
        /// ln x and the series sum nearly cancel; that window goes to the double-double series.
        /// </summary>
        private const double RootWindowLow = 0.36;
        private const double RootWindowHigh = 0.385;
        private const double DirectSeriesFrom = 3.2;
        private const double ArgumentAdditionFrom = 6.8;

        // Euler-Mascheroni constant split into high and low parts.
        private const double EulerHi = 0.5772156649015329;
        /// <summary>
        /// EulerLo is used only by PrecisePowerSeries; PowerSeries and DirectPowerSeries add
        /// EulerHi alone.
        /// </summary>
        private const double EulerLo = -4.942915152430645e-18;

        // log(2) split into high and low parts.
        private const double Ln2Hi = 0.6931471805599453;
        /// <summary>
        /// Ln multiplies this pair by the binary exponent of its argument to get e·ln 2 in
        /// double-double.
        /// </summary>
        private const double Ln2Lo = 2.3190468138462996e-17;

        /// <summary>
        /// Exponential integral Ei(x) = -E1(-x).
        /// </summary>
        /// <param name="x">Argument.</param>
        /// <returns>Value of Ei(x).</returns>
        public static double Ei(double x)
        {
            if (x < ContinuedFractionBelow)
            {
                return ContinuedFraction(x);
            }

            // Zero returns double.MinValue, the most negative finite double, not an infinity.
            if (x == 0.0)
            {
                return double.MinValue;
            }

            if (x < ArgumentAdditionFrom)
            {
                if (x >= PreciseSeriesBelow && x < DirectSeriesFrom)
                {
                    if (x >= RootWindowLow && x < RootWindowHigh)
                    {
                        return PrecisePowerSeries(x);
                    }

                    return PowerSeries(x);
                }

                if (x >= DirectSeriesFrom)
                {
                    return DirectPowerSeries(x);
                }

                // Only x in [-2.2, -1.4) reaches here: smaller x took the continued fraction and
                // [-1.4, 6.8) was handled above.
                return PrecisePowerSeries(x);
            }

            if (x < 50.0)
            {
                return ArgumentAddition(x);
            }

            // The argument-addition table ends at rounded argument 50, so x ≥ 50 reuses the
            // continued fraction used for negative x.
            return ContinuedFraction(x);
        }

        /// <summary>
        /// Returns -pk/qk, a convergent built by the three-term recurrence p_k = y_k·p_{k-1} +
        /// x_k·p_{k-2} (likewise q), with y starting at 1 - x and rising by 2, and x_k = -k². The
        /// first step uses e^x as its partial numerator, so for x = -3 the first convergent is
        /// -e^-3/4 ≈ -0.0124, against Ei(-3) ≈ -0.0130.
        /// </summary>
        private static double ContinuedFraction(double x)
        {
            double pkm2 = 1.0;
            double qkm2 = 0.0;
            double pkm1 = 0.0;
            double qkm1 = 1.0;
            double ans = Math.Exp(x);
            double yk = 1.0 - x;
            double xk = 1.0;
            double pk = yk * pkm1 + ans * pkm2;
            double qk = yk * qkm1 + ans * qkm2;
            int k = 1;

            // Compares pk/qk with the previous convergent by cross-multiplying instead of
            // dividing. On entry pkm1 is 0, so the right side is 0 and the loop runs whenever pk
            // is nonzero.
            while (Math.Abs(pk * qkm1 - pkm1 * qk) > FixedPointFloor * Math.Abs(pkm1 * qk))
            {
                // Dividing the two latest p and q values by qk leaves both convergent ratios
                // unchanged while keeping p and q from growing without bound over many steps.
                if (Math.Abs(qk) > 1.0)
                {
                    pkm2 = pkm1 / qk;
                    pkm1 = pk / qk;
                    qkm2 = qkm1 / qk;
                    qkm1 = 1.0;
                }
                else
                {
                    pkm2 = pkm1;
                    pkm1 = pk;
                    qkm2 = qkm1;
                    qkm1 = qk;
                }

                xk = -k * k;
                yk += 2.0;
                pk = yk * pkm1 + xk * pkm2;
                qk = yk * qkm1 + xk * qkm2;
                k++;
            }

            return -pk / qk;
        }

        /// <summary>
        /// Double-double value Hi + Lo, where Lo carries the rounding error of Hi. Every helper
        /// ends with TwoSum, so the returned Lo is at most half an ulp of Hi.
        /// </summary>
        private readonly record struct Pair(double Hi, double Lo)
        {
            public static Pair From(double value) => new(value, 0.0);

            public static Pair Zero => new(0.0, 0.0);
        }

        /// <summary>
        /// Sums x^n/(n·n!) in double-double: power carries x^n/n! by multiplying by x/n each step,
        /// and term divides by n once more. γ and ln|x| are added in the same format and rounded to
        /// double only at the end, so cancellation between the three parts costs fewer digits.
        /// </summary>
        private static double PrecisePowerSeries(double x)
        {
            Pair xPair = Pair.From(x);
            Pair sum = Pair.Zero;
            Pair power = Pair.From(1.0);

            for (int n = 1; n <= 80; n++)
            {
                power = Mul(power, Div(xPair, n));
                Pair term = Div(power, n);
                sum = Add(sum, term);

                // Takes at least 9 and at most 80 terms, and stops once a term falls below 1e-30
                // of the sum, or of 1 when the sum is smaller.
                if (n > 8 && Math.Abs(term.Hi) <= 1e-30 * Math.Max(1.0, Math.Abs(sum.Hi)))
                {
                    break;
                }
            }

            // Ln receives |x|, which is nonzero here because Ei returns early for zero.
            Pair result = Add(new Pair(EulerHi, EulerLo), Add(Ln(Math.Abs(x)), sum));
            return result.Hi + result.Lo;
        }

        /// <summary>
        /// The same series as PrecisePowerSeries but in plain double. For 3.2 ≤ x &lt; 6.8 every
        /// term is positive, so nothing cancels. The cap is higher because x^n/n! peaks near n = x
        /// before it decays.
        /// </summary>
        private static double DirectPowerSeries(double x)
        {
            double sum = 0.0;
            double term = 1.0;

            for (int n = 1; n < 400; n++)
            {
                term *= x / n;
                double added = term / n;
                sum += added;

                if (n > 8 && Math.Abs(added) <= 1e-18 * Math.Max(1.0, Math.Abs(sum)))
                {
                    break;
                }
            }

            return EulerHi + Math.Log(Math.Abs(x)) + sum;
        }

        /// <summary>
        /// Computes ln x in double-double for positive x. It splits x = m·2^e with m in [1, 2),
        /// then uses ln m = 2·atanh z with z = (m-1)/(m+1) in [0, 1/3), summing z^(2n+1)/(2n+1).
        /// Because z² &lt; 1/9, each power shrinks at least ninefold. Example: x = 0.37 gives e =
        /// -2, m = 1.48 and z ≈ 0.194.
        /// </summary>
        private static Pair Ln(double x)
        {
            int exponent = Math.ILogB(x);
            double mantissa = Math.ScaleB(x, -exponent);
            Pair z = Div(Add(Pair.From(mantissa), Pair.From(-1.0)),
                Add(Pair.From(mantissa), Pair.From(1.0)));
            Pair z2 = Mul(z, z);
            Pair power = z;
            Pair sum = Pair.Zero;

            for (int n = 0; n < 40; n++)
            {
                sum = Add(sum, Div(power, 2 * n + 1));
                power = Mul(power, z2);

                // 1e-32 is about the resolution of a double-double near 1, so later terms cannot
                // change the sum.
                if (Math.Abs(power.Hi) <= 1e-32)
                {
                    break;
                }
            }

            // Add(sum, sum) doubles the atanh sum exactly; e·ln 2 is then added using the split
            // constant.
            return Add(Add(sum, sum), Mul(new Pair(Ln2Hi, Ln2Lo), Pair.From(exponent)));
        }

        /// <summary>
        /// Error-free addition: high is the rounded sum and the returned low is exactly a + b -
        /// high, with no requirement on the order of magnitude of a and b.
        /// </summary>
        private static (double High, double Low) TwoSum(double a, double b)
        {
            double high = a + b;
            double bVirtual = high - a;
            double aVirtual = high - bVirtual;
            return (high, (a - aVirtual) + (b - bVirtual));
        }

        /// <summary>
        /// Adds high parts and low parts separately, folds the three error words into one low word,
        /// and renormalises with a final TwoSum.
        /// </summary>
        private static Pair Add(Pair a, Pair b)
        {
            (double high, double low) = TwoSum(a.Hi, b.Hi);
            (double loHigh, double loLow) = TwoSum(a.Lo, b.Lo);
            (double sumHigh, double sumLow) = TwoSum(high, loHigh);
            low += loLow + sumLow;
            (double resultHigh, double resultLow) = TwoSum(sumHigh, low);
            return new Pair(resultHigh, resultLow);
        }

        /// <summary>
        /// The fused multiply-add computes a·b - product with a single rounding, which is exactly
        /// the rounding error of product, barring overflow or underflow.
        /// </summary>
        private static (double High, double Low) TwoProd(double a, double b)
        {
            double product = a * b;
            return (product, Math.FusedMultiplyAdd(a, b, -product));
        }

        /// <summary>
        /// The Lo·Lo product is dropped as below double-double resolution; the two cross terms are
        /// added in plain double before renormalising.
        /// </summary>
        private static Pair Mul(Pair a, Pair b)
        {
            (double high, double low) = TwoProd(a.Hi, b.Hi);
            low += a.Hi * b.Lo;
            low += a.Lo * b.Hi;
            (double result, double resultLow) = TwoSum(high, low);
            return new Pair(result, resultLow);
        }

        /// <summary>
        /// One correction step: the FMA gives the exact remainder a.Hi - high·b, a.Lo is added to
        /// it, and dividing by b yields the low correction.
        /// </summary>
        private static Pair Div(Pair a, double b)
        {
            double high = a.Hi / b;
            double low = (Math.FusedMultiplyAdd(-high, b, a.Hi) + a.Lo) / b;
            (double result, double resultLow) = TwoSum(high, low);
            return new Pair(result, resultLow);
        }

        /// <summary>
        /// Same scheme with a double-double divisor: the remainder a - high·b is formed with Mul
        /// and Add, then divided by b.Hi alone, which is enough for the small correction term.
        /// </summary>
        private static Pair Div(Pair a, Pair b)
        {
            double high = a.Hi / b.Hi;
            Pair remainder = Add(a, new Pair(-Mul(Pair.From(high), b).Hi, -Mul(Pair.From(high), b).Lo));
            double low = (remainder.Hi + remainder.Lo) / b.Hi;
            (double result, double resultLow) = TwoSum(high, low);
            return new Pair(result, resultLow);
        }

        // Power series used for -1.4 <= x < 3.2 outside the root window.
        private static double PowerSeries(double x)
        {
            // Builds t0 = Σ H_k·(-x)^k/k! for k ≥ 1, with y holding the harmonic number H_k, xn =
            // (-x)^k and k2 = k!, then returns γ + ln|x| - e^x·t0. For x = 1 the partial sums run
            // -1, -0.25, -0.556, -0.469, -0.488 and settle near -0.4848, giving 0.5772 +
            // 2.7183·0.4848 ≈ 1.8951 = Ei(1).
            double xn = -x;
            double t0 = -x;
            double t = 0.0;
            double y = 1.0;
            double ans = EulerHi;
            double fk = 1.0;
            double k2 = 1.0;

            if (x == 0.0)
            {
                return double.MinValue;
            }

            // t is 0 on entry, so the first pass runs for any nonzero x. Later passes stop once
            // adding a term leaves t0 unchanged.
            while (Math.Abs(t0 - t) > FixedPointFloor * Math.Abs(t))
            {
                t = t0;
                fk += 1.0;
                xn *= -x;
                k2 *= fk;
                y += 1.0 / fk;
                t0 += y * xn / k2;
            }

            return ans + Math.Log(Math.Abs(x)) - (Math.Exp(x) * t0);
        }

        // Argument-addition series used for x >= 6.8.
        private static double ArgumentAddition(double x)
        {
            // Entry i serves the rounded argument i + 7, so the 44 entries cover rounded arguments
            // 7 through 50, matching the [6.8, 50) range that Ei sends here.
            double[] eiPositiveIntegerReference =
            {
                191.5047433355014, 440.3798995348383, 1037.8782907170896, 2492.2289762418777,
                6071.406374098611, 14959.532666397528, 37197.688490689034, 93192.51363396537,
                234955.8524907683, 595560.998670837, 1516637.8940425168, 3877904.3305974435,
                9950907.251046846, 25615652.664056588, 66127186.35548492, 171144671.30036366,
                443966369.83027124, 1154115391.8491828, 3005950906.5255485, 7842940991.898187,
                20496497119.880814, 53645118592.3147, 140599195758.4069, 368973209407.2742,
                969455575968.3939, 2550043566357.787, 6714640184076.498, 17698037244116.27,
                46690550144661.59, 123285207991209.77, 325798899867226.4, 861638819996578.6,
                2.2804462003019025e15, 6.039718263611242e15, 1.6006649143245042e16,
                4.2447960921368504e16, 1.1263482901669667e17, 2.9904447186323366e17,
                7.943916035704454e17, 2.1113423886478241e18, 5.614329680810343e18,
                1.4936302131129932e19, 3.975442747903745e19, 1.058563689713169e20,
            };

            // Adding 0.5 before truncating rounds to nearest, so r stays in [-0.5, 0.5): x = 7.3
            // gives n = 7 and r = 0.3; x = 6.8 gives n = 7 and r = -0.2.
            int integerPart = (int)(x + 0.5);
            int k = 0;
            double scaledInteger = integerPart;
            double remainder = x - scaledInteger;
            double denominator = scaledInteger;
            double exponential = Math.Exp(remainder);
            double correction = 1.0;
            // The zeroth term of the expansion about n is (e^r - 1)/n.
            double powerAccumulator = (exponential - 1.0) / denominator;
            // MaxValue makes the loop condition true on the first pass.
            double previousCorrection = double.MaxValue;
            double gamma = 1.0;
            double n2 = 1.0;
            double negativeRemainder = 0.0;
            bool hasPrevious = false;
            bool converging = false;

            while (Math.Abs(previousCorrection) > ArgumentAdditionFloor * Math.Abs(powerAccumulator))
            {
                k++;
                gamma *= k;
                denominator *= scaledInteger;
                n2 *= -remainder;
                correction += n2 / gamma;
                // The k-th term is k!·(S_k·e^r - 1)/n^(k+1), where correction holds S_k, the
                // partial sum of e^-r through (-r)^k/k!.
                double nextCorrection = gamma * (correction * exponential - 1.0) / denominator;
                double magnitude = Math.Abs(nextCorrection);

                // Because k! grows in the numerator, the terms eventually grow again. Once they
                // have started to shrink, the first term that fails to shrink ends the loop before
                // it is added. negativeRemainder holds the previous term's magnitude.
                if (hasPrevious)
                {
                    if (converging)
                    {
                        if (magnitude >= negativeRemainder)
                        {
                            break;
                        }
                    }
                    else if (magnitude < negativeRemainder)
                    {
                        converging = true;
                    }
                }

                hasPrevious = true;
                negativeRemainder = magnitude;
                previousCorrection = nextCorrection;
                powerAccumulator += previousCorrection;
            }

            // The result is the table value for n plus e^n times the accumulated expansion about
            // n.
            return eiPositiveIntegerReference[integerPart - 7] + (powerAccumulator * Math.Exp(scaledInteger));
        }
    }
}
