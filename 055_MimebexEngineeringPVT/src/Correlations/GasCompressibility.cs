using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Free-gas compressibility derived from pseudo-reduced compressibility.
/// </summary>
public static class GasCompressibility
{
    /// <summary>
    /// Calculate gas/free-gas compressibility from pseudo-reduced compressibility and Ppc.
    /// </summary>
    public static Compressibility FromPseudo(
        GasPseudoReducedCompressibility Cr,
        Pressure Ppc)
    {
        // Ppc must be positive because it is the divisor below.
        PseudoCriticalBounds.PressurePositive.Validate(Ppc, nameof(Ppc));

        // cg = cr / Ppc in 1/psi. Example: cr 0.5 with Ppc 670 psi gives about 7.46e-4 1/psi.
        double result = Cr.Dmnl / Ppc.Psi;
        CompressibilityBounds.Any.Validate(result, nameof(result));
        return Compressibility.From1PerPsi(result);
    }

    /// <summary>
    /// Calculate gas compressibility from pressure, temperature, and gas specific gravity.
    /// </summary>
    public static Compressibility FromGasSG(
        Pressure P,
        Temperature T,
        GasSpecificGravity SGgas)
    {
        // Ppc and Tpc both come from Sutton with no sour-gas correction. Mixing correlations would
        // make the reduced conditions inconsistent.
        Pressure Ppc = GasPseudoCriticalPressure.BySutton(SGgas);

        // Pseudo-critical temperature
        Temperature Tpc = GasPseudoCriticalTemperature.BySutton(SGgas);

        // Pseudo-reduced conditions.
        GasReducedPressure Ppr = GasReducedPressure.Pr(P, Ppc);
        GasReducedTemperature Tpr = GasReducedTemperature.Tr(T, Tpc);

        // Pseudo-reduced compressibility.
        GasPseudoReducedCompressibility Cr =
            GasPseudoReducedCompressibilityCorrelation.Cr(Ppr, Tpr);

        // Free-gas compressibility.
        return FromPseudo(Cr, Ppc);
    }
}
