using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Gas density correlation.
/// </summary>
public static class GasDensity
{
    /// <summary>
    /// Calculate gas density from pressure,
    /// temperature, apparent molecular weight,and gas compressibility factor.
    /// </summary>
    /// <param name="P">Pressure.</param>
    /// <param name="T">Temperature.</param>
    /// <param name="molecularWeight">Apparent molecular weight.</param>
    /// <param name="zFactor">
    /// Gas compressibility factor.
    /// </param>
    /// <returns>Gas density.</returns>
    public static Density Equation(
        Pressure P,
        Temperature T,
        MolecularWeight molecularWeight,
        GasCompressibilityFactor zFactor)
    {
        // Every input is checked before the arithmetic. Only the combination is checked afterward,
        // as a density.
        PressureBounds.Any.Validate(P, nameof(P));
        MolecularWeightBounds.Gas.Validate(molecularWeight, nameof(molecularWeight));
        TemperatureBounds.AnyRankine.Validate(T, nameof(T));
        ZFactorBounds.Gas.Validate(zFactor.Dmnl, nameof(zFactor) + "." + nameof(zFactor.Dmnl));

        // ρ = 0.0014935·P·M / (z·T) in g/cm³, with P in psi and T in °R. Example: 2000 psi, M 20,
        // z 0.9, 660 °R gives about 0.1006 g/cm³.
        double result = 0.0014935 * P.Psi * molecularWeight.GPerMol / (zFactor.Dmnl * T.DegR);

        DensityBounds.Gas.Validate(Density.FromGPerCm3(result), nameof(Density) + "." + nameof(Density.FromGPerCm3) + "(result)");
        
        return Density.FromGPerCm3(result);
    }

    /// <summary>
    /// Takes gas gravity instead of molecular weight. Gravity is only checked indirectly, through
    /// the molecular-weight bounds in Equation.
    /// </summary>
    public static Density Equation2(Pressure P, Temperature T, GasSpecificGravity SGgas, GasCompressibilityFactor zFactor)
    {
        // Apparent molecular weight is SG times air's. SG 0.65 gives 0.65·AirMa.
        var Ma = SGgas.Dmnl * MolecularWeight.AirMa.GPerMol;
        return Equation(P, T, MolecularWeight.FromGPerMol(Ma), zFactor);
    }
}
