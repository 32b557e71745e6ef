using Mimebex.Numerics;
using Mimebex.Numerics.Special;

namespace Mimebex.Engineering.Frac.Leakoff;

/// <summary>
/// The Carter area balance used by the KGD Carter length: the bracket
/// E(a) = erfcx(a) + 2a/sqrt(pi) - 1 and a plain fixed-point substitution that settles the half-length.
/// </summary>
internal static class CarterAreaBalance
{
    /// <summary>
    /// Below this argument the bracket is summed from its series instead of the closed form.
    /// </summary>
    internal const double SmallAlphaLimit = 0.05;

    /// <summary>
    /// Relative tolerance on the settled x.
    /// </summary>
    internal const double RelativeTolerance = 1e-12;

    /// <summary>
    /// After this many substitutions without meeting the tolerance, SolveFixedPoint throws instead
    /// of returning the last iterate.
    /// </summary>
    internal const int MaxIterations = 100;

    /// <summary>
    /// E(a) = erfcx(a) + 2*a/sqrt(pi) - 1.
    /// </summary>
    /// <remarks>
    /// Below SmallAlphaLimit the closed form subtracts nearly equal values, so the bracket is summed from the series
    /// erfcx(a) = sum over n of (-a)^n / Gamma(n/2 + 1); its first two terms cancel against 2a/sqrt(pi) - 1, leaving
    /// a^2 plus the terms from n = 3 on.
    /// </remarks>
    internal static double Bracket(double alpha)
    {
        // The switch is strict, so alpha exactly 0.05 takes the closed form.
        return alpha < SmallAlphaLimit ? SmallAlphaBracket(alpha) : ScaledComplementaryError.Evaluate(alpha) + 2.0 * alpha / System.Math.Sqrt(System.Math.PI) - 1.0;
    }

    private static double SmallAlphaBracket(double alpha)
    {
        // The n = 0 and n = 1 series terms cancel against 2a/sqrt(pi) - 1. The n = 2 term is a^2 /
        // Gamma(2) = a^2, so the sum starts there.
        var aToPower = alpha * alpha;
        var sum = aToPower;
        var factorial = 1.0;
        // This is Gamma(3/2). Each odd step multiplies it by n/2, which gives Gamma(5/2) ≈ 1.329
        // at n = 3.
        var doubleFactorial = System.Math.Sqrt(System.Math.PI) / 2.0;
        for (var n = 3; n <= 60; n++)
        {
            // The power alternates sign, giving (-a)^n, for example -a^3 at n = 3 and a^4 at n =
            // 4.
            aToPower *= -alpha;
            double gamma;
            // Gamma(x + 1) = x * Gamma(x) with x rising by 1 every two values of n. So even n
            // advance the integer chain from Gamma(2) = 1, and odd n advance the half-integer
            // chain.
            if (n % 2 == 0)
            {
                var half = n / 2.0;
                factorial *= half;
                gamma = factorial;
            }
            else
            {
                var half = n / 2.0;
                doubleFactorial *= half;
                gamma = doubleFactorial;
            }

            var term = aToPower / gamma;
            sum += term;
            // The sum stops once a term no longer changes it at about double precision. Sixty
            // terms is the hard cap.
            if (System.Math.Abs(term) <= 1e-18 * System.Math.Abs(sum))
            {
                break;
            }
        }

        return sum;
    }

    /// <summary>
    /// The value at which x reproduces itself under the given map.
    /// </summary>
    /// <remarks>
    /// Plain substitution x = map(x) from the initial value, stopping once the relative step falls within
    /// RelativeTolerance; throws a ConvergenceException after MaxIterations steps.
    /// </remarks>
    internal static double SolveFixedPoint(System.Func<double, double> map, double initial, string description)
    {
        var x = initial;
        for (var i = 0; i < MaxIterations; i++)
        {
            var next = map(x);
            // The step is measured relative to the new value, and the newer iterate is the one
            // returned.
            if (System.Math.Abs(next - x) <= RelativeTolerance * System.Math.Abs(next))
            {
                return next;
            }

            x = next;
        }

        throw new ConvergenceException($"The Carter area balance for {description} did not converge in {MaxIterations} iterations.");
    }
}
