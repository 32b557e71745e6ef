namespace Mimebex.Engineering.Thermodynamics.Flash;

using System;
using Models;

/// <summary>
/// Wilson correlation for initial K-value estimates.
/// </summary>
/// <remarks>
/// The exponent is clamped to ±500 before exponentiation, so the K-values stay
/// finite and strictly positive (saturating at e^±500) instead of overflowing
/// to infinity or underflowing to zero, giving a well-conditioned (if
/// conservative) initial guess.
/// </remarks>
public static class WilsonK
{
    /// <summary>
    /// Estimates initial K-values using the Wilson correlation.
    /// </summary>
    /// <param name="T">Temperature in K.</param>
    /// <param name="P">Pressure in Pa.</param>
    /// <param name="Tc">Critical temperatures in K.</param>
    /// <param name="Pc">Critical pressures in Pa.</param>
    /// <param name="omega">Acentric factors.</param>
    /// <returns>K-values for each component.</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="T"/> or <paramref name="P"/> is not positive.
    /// </exception>
    public static double[] Estimate(double T, double P, double[] Tc, double[] Pc, double[] omega)
    {
        // Both must be positive because Tc[i]/T divides by T and Pc[i]/P divides by P.
        if (T <= 0) throw new ArgumentOutOfRangeException(nameof(T), T, "Temperature must be positive.");
        if (P <= 0) throw new ArgumentOutOfRangeException(nameof(P), P, "Pressure must be positive.");

        // The count comes from Tc alone, so Pc and omega must be at least as long or indexing
        // throws.
        var n = Tc.Length;
        var k = new double[n];

        for (int i = 0; i < n; i++)
        {
            // Clamp the exponent into a range where exp() cannot overflow or
            // underflow to 0/∞ — this keeps K_i finite and strictly positive.
            const double maxExponent = 500.0;
            // With omega = 0 and T = Tc the exponent is 0 and K = Pc/P; for example Pc = 4.6e6 Pa
            // and P = 1e6 Pa give K = 4.6.
            double exponent = 5.373 * (1 + omega[i]) * (1 - Tc[i] / T);
            exponent = Math.Clamp(exponent, -maxExponent, maxExponent);
            k[i] = (Pc[i] / P) * Math.Exp(exponent);
        }

        return k;
    }

    /// <summary>
    /// Estimates initial K-values using the Wilson correlation from a component array.
    /// </summary>
    public static double[] Estimate(double T, double P, Component[] components)
    {
        // Copies into parallel arrays in component order, so k[i] belongs to components[i].
        var n = components.Length;
        var tc = new double[n];
        var pc = new double[n];
        var omega = new double[n];
        for (int i = 0; i < n; i++)
        {
            tc[i] = components[i].Tc;
            pc[i] = components[i].Pc;
            omega[i] = components[i].Omega;
        }
        return Estimate(T, P, tc, pc, omega);
    }
}
