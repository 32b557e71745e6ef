using System;
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Pseudo-reduced compressibility calculation
/// from pseudo-reduced pressure and temperature.
/// </summary>
public static class GasPseudoReducedCompressibilityCorrelation
{
    /// <summary>
    /// Calculate dimensionless pseudo-reduced compressibility (cr = 1/Ppr · ∂z/∂Ppr at constant Tpr).
    /// Analytical derivative of the Dranchuk–Abou-Kassem EOS.
    /// </summary>
    /// <param name="Ppr">Dimensionless pseudo-reduced pressure.</param>
    /// <param name="Tpr">Dimensionless pseudo-reduced temperature.</param>
    /// <returns>Dimensionless pseudo-reduced compressibility 1/Ppr · ∂z/∂Ppr at constant Tpr.</returns>
    public static GasPseudoReducedCompressibility Cr(
        GasReducedPressure Ppr,
        GasReducedTemperature Tpr)
    {
        // z is solved first because the reduced density, and every term below, depends on it.
        GasCompressibilityFactor z = GasZFactor.ByDranchukAbouKassem(Ppr, Tpr);

        // Dranchuk–Abou-Kassem coefficients. The derivative only matches the z above if these
        // equal the ones used to solve it.
        double
            A1 = 0.3265, A2 = -1.07,
            A3 = -0.5339, A4 = 0.01569,
            A5 = -0.05165, A6 = 0.5475,
            A7 = -0.7361, A8 = 0.1844,
            A9 = 0.1056, A10 = 0.6134,
            A11 = 0.721;


        double Tpr2 = Math.Pow(Tpr.Dmnl, 2);
        double Tpr3 = Math.Pow(Tpr.Dmnl, 3);
        double Tpr4 = Math.Pow(Tpr.Dmnl, 4);
        double Tpr5 = Math.Pow(Tpr.Dmnl, 5);
        // Reduced density ρr = 0.27·Ppr / (z·Tpr).
        double rHow = 0.27 * Ppr.Dmnl / (z.Dmnl * Tpr.Dmnl);
        double rHow2 = rHow * rHow;
        double rHow4 = rHow2 * rHow2;
        double z2 = Math.Pow(z.Dmnl, 2);

        double F1 = A1 + (A2 / Tpr.Dmnl) + (A3 / Tpr3) + (A4 / Tpr4) + (A5 / Tpr5);
        double F2 = A6 + (A7 / Tpr.Dmnl) + (A8 / Tpr2);
        double F3 = A9 * (A7 / Tpr.Dmnl + (A8 / Tpr2));
        double F4 = 2.0 * A10 * (rHow / Tpr3) * (1.0 + A11 * rHow2 - Math.Pow(A11 * rHow2, 2.0)) * Math.Exp(-A11 * rHow2);
        // F is ∂z/∂ρr at constant Tpr, term by term from the DAK z(ρr) form.
        double F = F1 + 2.0 * F2 * rHow - 5.0 * F3 * rHow4 + F4;

        
        // cr = 1/Ppr − 0.27/(z²·Tpr) · F / (1 + ρr/z·F). As Ppr approaches zero, the 1/Ppr term
        // dominates.
        return GasPseudoReducedCompressibility.From((1.0 / Ppr.Dmnl) - 0.27 / (z2 * Tpr.Dmnl) * (F / (1 + (rHow / z.Dmnl) * F)));
    }
}
