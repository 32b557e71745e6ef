using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.EoR.Chemical;

/// <summary>
/// The Huh (1979) microemulsion interfacial-tension relation at optimal salinity:
/// σ = C / N², with N the solubilization ratio and C an empirical constant.
/// </summary>
/// <remarks>
/// This library exposes the forward relation only: σ out, for a given N and C.
/// </remarks>
public static class MicroemulsionIft
{
    /// <summary>The typical empirical Huh constant C = 0.3 dyne/cm.</summary>
    public const double TypicalHuhConstantDynesPerCm = 0.3;

    /// <summary>σ = C / N². Returns a resolved-IFT measure validated against the microemulsion
    /// IFT band.
    /// </summary>
    /// <param name="solubilizationRatio">N, the solubilization ratio (oil and water ratios equal at
    /// the Type III midpoint). Finite, positive — a zero ratio would leave the quotient without an
    /// IFT; the library refuses.</param>
    /// <param name="huhConstantDynesPerCm">The empirical Huh (1979) constant C. Finite, positive.
    /// Default is 0.3 dyne/cm.</param>
    public static InterfacialTension ByHuh1979(double solubilizationRatio, double huhConstantDynesPerCm
            = TypicalHuhConstantDynesPerCm)
    {
        ChemicalBounds.SolubilizationRatio.Validate(solubilizationRatio, nameof(solubilizationRatio));
        ChemicalBounds.HuhConstant.Validate(huhConstantDynesPerCm, nameof(huhConstantDynesPerCm));

        // The solubilization minimum of 1e-6 keeps the divisor positive. For example, C = 0.3 and
        // N = 10 give 0.003 dyne/cm.
        var result = InterfacialTension.FromDynesPerCm(
            huhConstantDynesPerCm / (solubilizationRatio * solubilizationRatio));
        // Valid N and C can still leave the IFT band. N = 1e-6 with C = 0.3 gives 3e11 dyne/cm,
        // and N = 100 with C = 1e-6 gives 1e-10; both throw.
        ChemicalBounds.MicroemulsionIft.Validate(result, nameof(result));
        return result;
    }
}
