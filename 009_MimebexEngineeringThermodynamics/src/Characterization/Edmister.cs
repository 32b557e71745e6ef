using System;

namespace Mimebex.Engineering.Thermodynamics.Characterization;

public static class Edmister
{
    /// <summary>
    ///   The Edmister correlation's acentric factor estimate from the critical properties and the boiling point.
    /// </summary>
    /// <param name="Tc">The critical temperature, in kelvin.</param>
    /// <param name="Pc">The critical pressure, in pascals.</param>
    /// <param name="Tb">The boiling temperature, in kelvin.</param>
    /// <returns>The acentric factor.</returns>
    /// <exception cref="ArgumentException">When <paramref name="Tc" /> and <paramref name="Tb" /> are equal.</exception>
    public static double AcentricFactor(double Tc, double Pc, double Tb)
    {
        // The Rankine conversion scales Tc and Tb alike, so the ratio equals Tc/Tb. Pressure goes
        // from pascals to psia at 6894.757 Pa per psi.
        double tempR = Tc * 1.8, tbR = Tb * 1.8;
        double psiaCrit = Pc / 6894.757;
        double tempRatio = tempR / tbR;
        // A ratio within 1e-10 of one would make the denominator zero, so it is refused.
        if (Math.Abs(tempRatio - 1) < 1e-10)
        {
            throw new ArgumentException($"{nameof(Tc)} and {nameof(Tb)} are equal — Edmister correlation is undefined.");
        }
        // Computes ω = 3·log10(Pc / 14.7 psia) / (7·(Tc/Tb − 1)) − 1. With Pc = 147 psia and Tc/Tb
        // = 1.5 this gives 3/3.5 − 1 ≈ −0.143.
        return (3 * Math.Log10(psiaCrit / 14.7)) / (7 * (tempRatio - 1)) - 1;
    }
}
