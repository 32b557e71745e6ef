/*
 * Computes erfcx(x) = exp(x²)·erfc(x) for x ≥ 0 without forming either factor separately. It uses
 * a Maclaurin series up to 1.5, a fixed-depth continued fraction up to 20, and an asymptotic
 * series beyond. Negative or NaN input throws ArgumentOutOfRangeException.
 */
using System;

namespace Mimebex.Numerics.Special
{
    /// <summary>
    /// Scaled complementary error function exp(x^2) * erfc(x).
    /// </summary>
    public static class ScaledComplementaryError
    {
        private const double SeriesLimit = 1.5;
        private const double ContinuedFractionLimit = 20.0;

        /// <summary>
        /// Evaluates exp(x^2) * erfc(x) for x >= 0.
        /// </summary>
        public static double Evaluate(double x)
        {
            if (double.IsNaN(x) || x < 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(x), x,
                    "The argument must be a non-negative number.");
            }

            if (x == 0.0)
            {
                return 1.0;
            }

            if (x <= SeriesLimit)
            {
                return PowerSeries(x);
            }

            if (x <= ContinuedFractionLimit)
            {
                return ContinuedFraction(x);
            }

            return AsymptoticSeries(x);
        }

        /// <summary>
        /// Sums (-x)^n/Γ(n/2 + 1). The even and odd denominators are built separately with Γ(z + 1)
        /// = z·Γ(z), starting from Γ(1) = 1 and Γ(3/2) = √π/2. The terms alternate in sign, and the
        /// loop stops at 200 terms or once a term is below 1e-18 of the sum.
        /// </summary>
        private static double PowerSeries(double x)
        {
            double sum = 1.0;
            double term = 1.0;
            double evenDenominator = 1.0;
            double oddDenominator = Math.Sqrt(Math.PI) / 2.0;

            term *= -x;
            sum += term / oddDenominator;

            for (int n = 2; n <= 200; n++)
            {
                term *= -x;

                double denominator;
                if ((n & 1) == 0)
                {
                    denominator = n / 2.0 * evenDenominator;
                    evenDenominator = denominator;
                }
                else
                {
                    denominator = n / 2.0 * oddDenominator;
                    oddDenominator = denominator;
                }

                double addend = term / denominator;
                sum += addend;

                if (Math.Abs(addend) <= 1e-18 * Math.Abs(sum))
                {
                    break;
                }
            }

            return sum;
        }

        private static double ContinuedFraction(double x)
        {
            double result = x;

            // Evaluates x + (1/2)/(x + 1/(x + (3/2)/(x + …))) bottom-up from depth 200, with no
            // convergence test. erfcx is 1/√π divided by that value.
            for (int n = 200; n >= 1; n--)
            {
                result = x + (n / 2.0 / result);
            }

            return 1.0 / (Math.Sqrt(Math.PI) * result);
        }

        private static double AsymptoticSeries(double x)
        {
            double sum = 1.0;
            double term = 1.0;
            double previousMagnitude = 1.0;

            // For x > 20 the ratio (2n - 1)/(2x²) stays below 119/800 for n ≤ 60, so when called
            // from Evaluate the growth check does not fire and all 60 terms are added.
            for (int n = 1; n <= 60; n++)
            {
                term *= -(2.0 * n - 1.0) / (2.0 * x * x);
                double magnitude = Math.Abs(term);

                if (magnitude > previousMagnitude)
                {
                    break;
                }

                sum += term;
                previousMagnitude = magnitude;
            }

            return sum / (x * Math.Sqrt(Math.PI));
        }
    }
}
