/*
 * Validates a mole-fraction span in one pass: each entry is checked before it joins the running
 * sum, so the first bad entry throws with its index, and the sum test runs only once all entries
 * pass.
 */
using System;

namespace Mimebex.Engineering.Thermodynamics.Models;

// Shared validation for mole-fraction vectors: the fractions must be finite,
// non-negative and sum to 1.
internal static class CompositionChecks
{
    public const double SumTolerance = 1e-6;

    public static void RequireFractions(ReadOnlySpan<double> z)
    {
        if (z.Length == 0)
            throw new ArgumentException("Must have at least one component.");

        double sum = 0.0;
        for (int i = 0; i < z.Length; i++)
        {
            double zi = z[i];
            if (!double.IsFinite(zi) || zi < 0.0)
                throw new ArgumentOutOfRangeException(nameof(z), zi,
                    $"Mole fraction z[{i}] must be finite and non-negative.");
            sum += zi;
        }

        // Absolute bound: a sum of 0.9999995 passes, 1.000002 throws.
        if (Math.Abs(sum - 1.0) > SumTolerance)
            throw new ArgumentException($"Mole fractions must sum to 1.0, got {sum:G10}.");
    }
}
