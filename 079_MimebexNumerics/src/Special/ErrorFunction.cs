using System.Runtime.CompilerServices;

namespace Mimebex.Numerics.Special;

/// <summary>
/// Computes the error function, the complementary error function, and its inverse.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Erf"/> and <see cref="Erfc"/> follow the rational approximations of fdlibm, with
/// FMA-accelerated split evaluation on some paths. <see cref="Erfc"/> is valid for arguments of
/// any sign; <see cref="Erf"/> returns exactly ±1 for |x| ≥ 6.
/// </para>
/// <para>
/// <see cref="ErfInv"/> starts from the Maclaurin series of the inverse for |y| ≤ ½ and from
/// Winitzki's approximate inverse otherwise, and refines the estimate with up to six Halley
/// iterations on <see cref="Erf"/> or on <see cref="Erfc"/> respectively.
/// </para>
/// </remarks>
public static class ErrorFunction
{
    /// <summary>The error function saturates to ±1 beyond this bound.</summary>
    private const double ErfSaturation = 6.0;

    /// <summary>
    /// From this bound on the complementary error function is returned as zero.
    /// </summary>
    private const double ErfcUnderflow = 27.3;

    /// <summary>Absolute-value bound of the first rational approximation.</summary>
    private const double FirstIntervalEnd = 0.84375;

    /// <summary>Absolute-value bound of the second rational approximation.</summary>
    private const double SecondIntervalEnd = 1.25;

    /// <summary>
    /// Argument at which the tail approximation switches from its first to its second set of
    /// coefficients.
    /// </summary>
    private const double AsymptoticSplit = 2.8571414947509766;

    /// <summary>Below this magnitude erf(x) is evaluated as x + Efx·x.</summary>
    private const double LinearBelow = 3.725290298461914e-09;

    /// <summary>
    /// Below this magnitude erfc(x) is evaluated as 1 - x.
    /// </summary>
    private const double ComplementBelow = 1.3877787807814457e-17;

    /// <summary>
    /// Below this magnitude erf is evaluated with the argument scaled by 8 to avoid underflow.
    /// </summary>
    private const double ScaleBelow = 2.848094538889218e-306;

    private const double Erx = 0.84506291151046753;
    private const double Efx = 0.1283791670955126;

    /// <summary>8 · Efx.</summary>
    private const double Efx8 = 1.0270333367641007;

    private const double InverseLn2 = 1.4426950408889634;
    private const double Ln2High = 6.93147180369123816490e-01;
    private const double Ln2Low = 1.90821492927058770002e-10;

    private const double TwoOverSqrtPi = 1.1283791670955126;
    private const double HalfSqrtPi = 0.88622692545275801;

    private const int MaxRefinements = 6;

    /// <summary>
    /// Pp/Qq give erf(x) ≈ x + x·Pp(x²)/Qq(x²) for |x| &lt; 0.84375. Coefficients run from lowest
    /// order to highest, which is the order Horner expects.
    /// </summary>
    private static ReadOnlySpan<double> Pp => [
        0.12837916709551256,
        -0.3250421072470015,
        -0.02848174957559851,
        -0.005770270296489442,
        -2.3763016656650163e-05];

    private static ReadOnlySpan<double> Qq => [
        1,
        0.39791722395915535,
        0.0650222499887673,
        0.005081306281875766,
        0.00013249473800432164,
        -3.960228278775368E-06];

    /// <summary>
    /// Pa/Qa give a ratio in s = |x| - 1 for 0.84375 ≤ |x| &lt; 1.25. The ratio is added to Erx.
    /// </summary>
    private static ReadOnlySpan<double> Pa => [
        -0.0023621185607526594,
        0.41485611868374833,
        -0.3722078760357013,
        0.31834661990116175,
        -0.11089469428239668,
        0.035478304325618236,
        -0.002166375594868791];

    private static ReadOnlySpan<double> Qa => [
        1,
        0.10642088040084423,
        0.540397917702171,
        0.07182865441419627,
        0.12617121980876164,
        0.01363708391202905,
        0.011984499846799107];

    /// <summary>
    /// Ra/Sa serve 1.25 ≤ |x| &lt; AsymptoticSplit and Rb/Sb serve larger |x|. Both are evaluated
    /// in s = 1/x².
    /// </summary>
    private static ReadOnlySpan<double> Ra => [
        -0.009864944034847148,
        -0.6938585727071818,
        -10.558626225323291,
        -62.375332450326006,
        -162.39666946257347,
        -184.60509290671104,
        -81.2874355063066,
        -9.814329344169145];

    private static ReadOnlySpan<double> Sa => [
        1,
        19.651271667439257,
        137.65775414351904,
        434.56587747522923,
        645.3872717332679,
        429.00814002756783,
        108.63500554177944,
        6.570249770319282,
        -0.0604244152148581];

    private static ReadOnlySpan<double> Rb => [
        -0.0098649429247001,
        -0.799283237680523,
        -17.757954917754752,
        -160.63638485582192,
        -637.5664433683896,
        -1025.0951316110772,
        -483.5191916086514];

    private static ReadOnlySpan<double> Sb => [
        1,
        30.33806074348246,
        325.7925129965739,
        1536.729586084437,
        3199.8582195085955,
        2553.0504064331644,
        474.52854120695537,
        -22.44095244658582];

    /// <summary>
    /// ExpSeries[k] = 1/(k+2)!, so r²·Horner(ExpSeries, r) is e^r - 1 - r truncated after r¹⁵.
    /// </summary>
    private static ReadOnlySpan<double> ExpSeries => [
        0.5,
        1.0 / 6.0,
        1.0 / 24.0,
        1.0 / 120.0,
        1.0 / 720.0,
        1.0 / 5040.0,
        1.0 / 40320.0,
        1.0 / 362880.0,
        1.0 / 3628800.0,
        1.0 / 39916800.0,
        1.0 / 479001600.0,
        1.0 / 6227020800.0,
        1.0 / 87178291200.0,
        1.0 / 1307674368000.0];

    /// <summary>
    /// Returns the error function of a value: the probability that a normal variate lies within
    /// <paramref name="x"/> standard deviations of its mean.
    /// </summary>
    /// <param name="x">The value to evaluate.</param>
    /// <returns>A value between -1 and 1; NaN when <paramref name="x"/> is NaN.</returns>
    /// <remarks>
    /// For |<paramref name="x"/>| ≥ 6 the result is exactly ±1.
    /// </remarks>
    public static double Erf(double x)
    {
        if (double.IsNaN(x))
            return double.NaN;

        var ax = Math.Abs(x);

        if (ax < FirstIntervalEnd)
        {
            // In this range x + Efx·x is x·TwoOverSqrtPi with the leading x kept exact. Below
            // ScaleBelow, Efx·x could lose bits as a subnormal, so it is formed at 8× scale and
            // brought back by 0.125.
            if (ax < LinearBelow)
                return ax >= ScaleBelow
                    ? x + Efx * x
                    : 0.125d * (8 * x + Efx8 * x);

            var zr = x * x;

            return x + x * (Horner(Pp, zr) / Horner(Qq, zr));
        }

        if (ax < SecondIntervalEnd)
        {
            // erf is odd, so the magnitude is computed on |x| and the sign is restored afterwards.
            var v = Erx + MiddleRatio(ax - 1);

            return x < 0 ? -v : v;
        }

        // erfc(6) is about 2e-17, below the rounding step of doubles just under 1, so ±1 is the
        // rounded result.
        if (ax >= ErfSaturation)
            return x < 0 ? -1.0 : 1.0;

        var magnitude = 1 - Tail(ax);

        return x < 0 ? -magnitude : magnitude;
    }

    /// <summary>
    /// Returns the complementary error function of a value: 1 minus the error function, computed
    /// directly so that it retains relative accuracy as the result approaches zero.
    /// </summary>
    /// <param name="x">The value to evaluate.</param>
    /// <returns>A non-negative value; NaN when <paramref name="x"/> is NaN.</returns>
    public static double Erfc(double x)
    {
        if (double.IsNaN(x))
            return double.NaN;

        var ax = Math.Abs(x);

        if (ax < FirstIntervalEnd)
        {
            // Here 2x/√π is below the rounding of 1, so 1 - x rounds the same as erfc(x).
            if (ax < ComplementBelow)
                return 1 - x;

            var zr = x * x;

            // For x < 0.25, which includes every negative x here, erf(x) stays under about 0.28,
            // so the plain subtraction loses little. From 0.25 on the result falls toward about
            // 0.23, so the ratio is carried as a hi/lo pair.
            if (x < 0.25)
                return 1 - Math.FusedMultiplyAdd(x, Horner(Pp, zr) / Horner(Qq, zr), x);

            var ratio = Divide(HornerCompensated(Pp, zr), HornerCompensated(Qq, zr));
            var p = ratio.High;
            var plo = ratio.Low;

            // erfc(x) = ½ - ((x - ½) + x·p), with the low parts folded into one final rounding.
            var product = x * p;
            var productLow = Math.FusedMultiplyAdd(x, p, -product) + x * plo;
            var (difference, differenceLow) = TwoSum(x - 0.5, product);

            var (head, headLow) = TwoSum(0.5, -difference);

            return head + (headLow - (differenceLow + productLow));
        }

        if (ax < SecondIntervalEnd)
        {
            // erfc(-t) = 1 + erf(t). The sum is at least 1, so nothing cancels.
            if (x < 0)
                return 1 + (Erx + MiddleRatio(ax - 1));

            var quotient = Divide(HornerCompensated(Pa, ax - 1), HornerCompensated(Qa, ax - 1));
            // 1 - Erx is exact because Erx lies in [0.5, 1]. Subtracting both parts of the
            // quotient keeps the digits that cancel as erfc falls to about 0.077 at 1.25.
            var (sum, sumLow) = TwoSum(1 - Erx, -quotient.High);

            return sum + (sumLow - quotient.Low);
        }

        if (x < 0)
            return ax >= ErfSaturation ? 2.0 : 2 - Tail(ax);

        return ax >= ErfcUnderflow ? 0.0 : Tail(ax);
    }

    /// <summary>
    /// Returns the inverse of the <see cref="Erf"/> function.
    /// </summary>
    /// <param name="y">The value, in the closed interval [-1, 1], whose inverse-error-function result is required.</param>
    /// <returns>A value <paramref name="y"/> is the error function of; ±∞ at ±1.</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="y"/> is NaN or falls outside the interval [-1, 1].
    /// </exception>
    /// <remarks>
    /// Iteration stops early once a step falls below about 2·10⁻¹⁶ relative to the iterate.
    /// </remarks>
    public static double ErfInv(double y)
    {
        // The range pattern is false for NaN, so NaN needs its own check.
        if (double.IsNaN(y) || y is < -1.0 or > 1.0)
            throw new ArgumentOutOfRangeException(nameof(y), y, "The argument must lie in [-1, 1].");

        // Returning y keeps the sign of -0.0.
        if (y == 0)
            return y;

        var a = Math.Abs(y);

        // Handling ±1 here keeps Math.Log(0) out of RefineOnErfc.
        if (a == 1)
            return y < 0 ? double.NegativeInfinity : double.PositiveInfinity;

        // Above ½ the target 1 - a is solved on Erfc, which keeps relative accuracy as a
        // approaches 1.
        var magnitude = a <= 0.5 ? RefineOnErf(a) : RefineOnErfc(a);

        return y < 0 ? -magnitude : magnitude;
    }

    /// <summary>
    /// Evaluates the middle rational approximation P(s)/Q(s) at s = |x| - 1.
    /// </summary>
    private static double MiddleRatio(double s) => Horner(Pa, s) / Horner(Qa, s);

    /// <summary>
    /// Evaluates erfc(<paramref name="y"/>) = exp(-y² - 0.5625 + R(1/y²))/y for y ≥ 1.25.
    /// </summary>
    /// <remarks>
    /// z is <paramref name="y"/> with its low 32 bits cleared, so z² is exact. The exponential is
    /// reduced as e^x = 2ⁿ·e^r with n = Round(x/ln 2) and a two-part ln 2, and e^r is evaluated
    /// from its Taylor series.
    /// </remarks>
    private static double Tail(double y)
    {
        var s = 1.0 / (y * y);
        double ratio;

        if (y < AsymptoticSplit)
        {
            var rr = Horner(Ra, s);
            var ss = Horner(Sa, s);

            ratio = rr / ss;
        }
        else
        {
            var rr = Horner(Rb, s);
            var ss = Horner(Sb, s);

            ratio = rr / ss;
        }

        var z = BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(y) & unchecked((long)0xffffffff00000000));
        var e1 = -z * z - 0.5625;
        // (z - y)(z + y) + ratio = z² - y² + ratio. So e1 + e2 = -y² - 0.5625 + ratio, with all
        // the inexact parts gathered in e2.
        var e2 = (z - y) * (z + y) + ratio;
        // n is the nearest integer to x/ln 2, which leaves |r| at about ln 2 / 2 ≈ 0.35 or less.
        var n = Math.Round((e1 + e2) * InverseLn2);
        var (r1, low1) = TwoSum(Math.FusedMultiplyAdd(-n, Ln2High, e1), e2);
        var highTerm = n * Ln2Low;
        var lowTerm = Math.FusedMultiplyAdd(n, Ln2Low, -highTerm);
        var (r2, low2) = TwoSum(r1, -highTerm);
        var r = r2;
        var rLow = low1 + low2 - lowTerm;

        var series = r * r * Horner(ExpSeries, r);
        var (unit, unitLow) = TwoSum(1, r);

        // e^r = 1 + r + series. The rounding of 1 + r and the reduction error rLow·e^r,
        // approximated by rLow·(1 + r), both go into the low part.
        unitLow += series + rLow * (1 + r);

        var quotient = unit / y;
        // The FMA gives the exact remainder unit - quotient·y, so quotientLow corrects the rounded
        // division.
        var quotientLow = (Math.FusedMultiplyAdd(-quotient, y, unit) + unitLow) / y;

        // 2ⁿ is applied last, so only this step can underflow. For large y the result becomes
        // subnormal or zero here.
        return Math.ScaleB(quotient + quotientLow, (int)n);
    }

    /// <summary>
    /// Evaluates the polynomial by Horner's rule as <c>(hi, lo)</c>, carrying the rounding error
    /// of every step in the low part.
    /// </summary>
    private static (double High, double Low) HornerCompensated(ReadOnlySpan<double> coefficients, double x)
    {
        var highPart = coefficients[^1];
        var lowPart = 0.0;

        for (var i = coefficients.Length - 2; i >= 0; i--)
        {
            var product = highPart * x;
            // The FMA recovers the product's rounding error exactly. Together with TwoSum's error,
            // lowPart carries each step's error through the same Horner recurrence.
            var productError = Math.FusedMultiplyAdd(highPart, x, -product);
            var (sum, error) = TwoSum(product, coefficients[i]);

            highPart = sum;
            lowPart = Math.FusedMultiplyAdd(lowPart, x, productError + error);
        }

        return (highPart, lowPart);
    }

    /// <summary>
    /// Divides one <c>(hi, lo)</c> pair by another, returning the quotient as a <c>(hi, lo)</c> pair.
    /// </summary>
    private static (double High, double Low) Divide((double High, double Low) a, (double High, double Low) b)
    {
        var high = a.High / b.High;
        // The FMA residual a.High - high·b.High is exact. Folding in both low parts gives a single
        // correction term.
        var low = (Math.FusedMultiplyAdd(-high, b.High, a.High) + a.Low - high * b.Low) / b.High;

        return (high, low);
    }

    /// <summary>
    /// Returns the rounded sum and its rounding error: high + low equals a + b exactly.
    /// </summary>
    private static (double High, double Low) TwoSum(double a, double b)
    {
        var high = a + b;
        var bv = high - a;

        // This is Knuth's branch-free two-sum, which needs no ordering of |a| and |b|.
        return (high, a - (high - bv) + (b - bv));
    }

    /// <summary>
    /// Evaluates a polynomial by Horner's rule using fused multiply-add.
    /// </summary>
    private static double Horner(ReadOnlySpan<double> coefficients, double x)
    {
        var result = coefficients[^1];

        for (var i = coefficients.Length - 2; i >= 0; i--)
            result = Math.FusedMultiplyAdd(result, x, coefficients[i]);

        return result;
    }

    /// <summary>
    /// Starts from the Maclaurin series of the inverse error function and refines it with
    /// Halley iterations on erf.
    /// </summary>
    private static double RefineOnErf(double a)
    {
        var s = HalfSqrtPi * a;
        var s2 = s * s;
        // This is the Maclaurin series of erf⁻¹ in s = (√π/2)·a, taken through s¹¹.
        var x0 = s * (1 + s2 * (1 / 3.0 + s2 * (0.23333333333333334 + s2 * (0.2015873015873016 +
               s2 * (0.19263668430335096 + s2 * 0.19532547699214367)))));

        for (var i = 0; i < MaxRefinements; i++)
        {
            var x1 = Erf(x0);
            var f = x1 - a;

            // erf'(x) = 2·exp(-x²)/√π.
            var derivative = TwoOverSqrtPi * Math.Exp(-x0 * x0);
            // Because erf'' = -2x·erf', the Halley step f/(f' - f·f''/(2f')) simplifies to f/(f' +
            // x·f).
            var step = f / (derivative + x0 * f);

            x0 -= step;

            if (Math.Abs(step) <= 2e-16 * Math.Abs(x0))
                break;
        }

        return x0;
    }

    /// <summary>
    /// Starts from Winitzki's approximate inverse and refines it with Halley iterations on erfc,
    /// where the complementary form keeps relative accuracy (|y| > ½).
    /// </summary>
    private static double RefineOnErfc(double a)
    {
        // 1 - a is exact for a in [½, 1]. The product nmy·(1 + a) forms 1 - a² without subtracting
        // a².
        var nmy = 1 - a;
        var loga = Math.Log(nmy * (1 + a));
        var xp = 4.330746750799873 + 0.5 * loga;
        var x0 = Math.Sqrt(Math.Sqrt(xp * xp - loga / 0.147) - xp);

        for (var i = 0; i < MaxRefinements; i++)
        {
            var x1 = Erfc(x0);
            var f = x1 - nmy;
            var derivative = -TwoOverSqrtPi * Math.Exp(-x0 * x0);
            // erfc'' = -2x·erfc' as well, so the Halley step keeps the form f/(f' + x·f).
            var step = f / (derivative + x0 * f);

            x0 -= step;

            if (Math.Abs(step) <= 2e-16 * Math.Abs(x0))
                break;
        }

        return x0;
    }
}
