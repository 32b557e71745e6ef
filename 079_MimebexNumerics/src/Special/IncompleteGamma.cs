/*
 * Computes the regularized incomplete gamma functions P(a, x) and Q(a, x) = 1 - P. Both public
 * methods validate the inputs and return fixed values at x = 0 and x = +∞. Otherwise they use a
 * power series for x < a + 1 and a continued fraction otherwise, taking one minus the result when
 * the other function is needed. Both evaluators share a prefactor x^a·e^-x/Γ(a) and throw
 * ArithmeticException if they do not converge within MaxIterations.
 */
using MathNet.Numerics;
using System;

namespace Mimebex.Numerics.Special
{
    /// <summary>
    /// Stable regularized incomplete gamma functions.
    /// </summary>
    public static class IncompleteGamma
    {
        private const int MaxIterations = 100000;
        private const double RelativeEpsilon = 2.220446049250313e-16;
        private const double LentzFloor = 1e-300;

        /// <summary>
        /// Lower regularized incomplete gamma function P(a, x).
        /// </summary>
        /// <param name="a">Shape parameter.</param>
        /// <param name="x">Non-negative argument.</param>
        /// <returns>Lower regularized gamma value.</returns>
        public static double LowerRegularized(double a, double x)
        {
            Validate(a, x);

            if (x == 0.0)
            {
                return 0.0;
            }

            if (double.IsPositiveInfinity(x))
            {
                return 1.0;
            }

            return x < a + 1.0
                ? Series(a, x)
                : 1.0 - ContinuedFraction(a, x);
        }

        /// <summary>
        /// Upper regularized incomplete gamma function Q(a, x).
        /// </summary>
        /// <param name="a">Shape parameter.</param>
        /// <param name="x">Non-negative argument.</param>
        /// <returns>Upper regularized gamma value.</returns>
        public static double UpperRegularized(double a, double x)
        {
            Validate(a, x);

            if (x == 0.0)
            {
                return 1.0;
            }

            if (double.IsPositiveInfinity(x))
            {
                return 0.0;
            }

            return x < a + 1.0
                ? 1.0 - Series(a, x)
                : ContinuedFraction(a, x);
        }

        private static void Validate(double a, double x)
        {
            // !(a > 0) also rejects NaN, since NaN fails every comparison. For x, +∞ passes
            // validation and is handled by the callers.
            if (!(a > 0.0) || double.IsInfinity(a))
            {
                throw new ArgumentOutOfRangeException(nameof(a), a, 
                    "The shape a must be finite and greater than 0.");
            }

            if (!(x >= 0.0))
            {
                throw new ArgumentOutOfRangeException(nameof(x), x, 
                    "The argument x must be greater than or equal to 0.");
            }
        }

        private static double Prefactor(double a, double x)
        {
            // Formed as exp(a·ln x - x - ln Γ(a)), so large a or x do not overflow x^a or Γ(a) on
            // their own.
            return Math.Exp((a * Math.Log(x)) - x - SpecialFunctions.GammaLn(a));
        }

        /// <summary>
        /// Sums x^n/(a(a+1)…(a+n)), each term being the previous one times x/(a+n). For a = 1 and x
        /// = 1 the sum tends to e - 1 ≈ 1.718 and the prefactor is e^-1, giving P ≈ 0.632 = 1 -
        /// e^-1.
        /// </summary>
        private static double Series(double a, double x)
        {
            double da = a;
            double term = 1.0 / a;
            double sum = term;

            for (int n = 0; n < MaxIterations; n++)
            {
                da += 1.0;
                term *= x / da;
                sum += term;

                if (Math.Abs(term) < Math.Abs(sum) * RelativeEpsilon)
                {
                    return sum * Prefactor(a, x);
                }
            }

            throw new ArithmeticException(
                $"Incomplete gamma series did not converge for a = {a}, x = {x}.");
        }

        private static double ContinuedFraction(double a, double x)
        {
            // Modified Lentz evaluation of the continued fraction for Q. It is only called with x
            // ≥ a + 1, so the starting b = x + 1 - a is at least 2. LentzFloor replaces a
            // near-zero d or c so that no step divides by zero.
            double b = x + 1.0 - a;
            double c = 1.0 / LentzFloor;
            double d = 1.0 / b;
            double result = d;

            for (int n = 1; n <= MaxIterations; n++)
            {
                double an = -n * (n - a);
                b += 2.0;
                d = (an * d) + b;
                
                if (Math.Abs(d) < LentzFloor)
                {
                    d = LentzFloor;
                }
                
                c = b + (an / c);
                
                if (Math.Abs(c) < LentzFloor)
                {
                    c = LentzFloor;
                }
                
                d = 1.0 / d;
                double delta = d * c;
                result *= delta;

                if (Math.Abs(delta - 1.0) < RelativeEpsilon)
                {
                    return Prefactor(a, x) * result;
                }
            }

            throw new ArithmeticException(
                $"Incomplete gamma continued fraction did not converge for a = {a}, x = {x}.");
        }
    }
}
