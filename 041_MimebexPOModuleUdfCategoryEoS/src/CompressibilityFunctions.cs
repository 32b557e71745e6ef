/*
 * Returns one cubic-EoS compressibility factor for a mixture described by Excel ranges, with
 * Peng-Robinson and SRK variants that differ only in the builder they call. Each one parses props
 * into components, checks kij against the component count, and validates the phase letter. It then
 * builds the mixture from the mole fractions and picks one Z from the array the EoS returns.
 */
using Mimebex.Engineering.Thermodynamics.Eos.Builders;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.EoS;

/// <summary>
/// Excel functions for compressibility factor calculation.
/// </summary>
public static class CompressibilityFunctions
{
    [ExcelUDF(
        UnicodeName = "PO.EoS.Z.PR",
        Description = "Calculates compressibility factor using Peng-Robinson EoS, [dimensionless]. Returns Z for specified phase.")]
    public static double ZFactorPR(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")]
        double temperature,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")]
        double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")]
        double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")]
        double[,] props,
        [ExcelUDFParameter(UnicodeName = "phase", Description = "'V' for vapor, 'L' for liquid.")]
        string phase,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")]
        double[,] kij)
    {
        // Components get generated names C1, C2 and so on, since only numbers come from the range.
        var components = ArrayHelpers.ParsePropsArray(props);
        // A single-cell kij comes back null, and that null is what reaches the builder when kij is
        // left out. Any other size must be N×N, with N taken from the props rows.
        var kijMatrix = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var phaseEnum = ArrayHelpers.ValidatePhase(phase);

        var mixture = Mixture.FromFractions(components, z);
        // Z returns an array of roots, and the phase decides which one is reported.
        var zFactors = CubicEoSBuilder.PengRobinson(components, kijMatrix).Z(temperature, pressure, mixture);

        // Liquid takes the first entry and vapor the last; when the array holds a single root,
        // both give the same Z.
        return phaseEnum switch
        {
            Mimebex.Engineering.Thermodynamics.Eos.Phase.Liquid => zFactors[0],
            _ => zFactors[^1],
        };
    }

    [ExcelUDF(
        UnicodeName = "PO.EoS.Z.SRK",
        Description = "Calculates compressibility factor using SRK EoS, [dimensionless]. Returns Z for specified phase.")]
    public static double ZFactorSRK(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")]
        double temperature,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")]
        double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")]
        double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")]
        double[,] props,
        [ExcelUDFParameter(UnicodeName = "phase", Description = "'V' for vapor, 'L' for liquid.")]
        string phase,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")]
        double[,] kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var kijMatrix = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var phaseEnum = ArrayHelpers.ValidatePhase(phase);

        var mixture = Mixture.FromFractions(components, z);
        // Same steps as ZFactorPR; only the EoS builder changes.
        var zFactors = CubicEoSBuilder.SRK(components, kijMatrix).Z(temperature, pressure, mixture);

        // Same first-for-liquid, last-for-vapor selection as the Peng-Robinson version.
        return phaseEnum switch
        {
            Mimebex.Engineering.Thermodynamics.Eos.Phase.Liquid => zFactors[0],
            _ => zFactors[^1],
        };
    }
}
