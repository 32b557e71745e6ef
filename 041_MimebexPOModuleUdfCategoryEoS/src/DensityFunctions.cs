/*
 * Computes mixture density and molar volume from Excel ranges with the Peng-Robinson or SRK cubic
 * EoS. All four functions share one input pipeline: props become components, and kij is checked
 * against their count or dropped when it is a single cell. The phase letter is then validated, and
 * the mole fractions become a Mixture. The density functions hand the phase straight to the EoS
 * Density call. The molar-volume functions instead get back an array and choose the entry
 * themselves, the same way the Z functions do.
 */
using Mimebex.Engineering.Thermodynamics.Eos.Builders;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.EoS;

/// <summary>
/// Excel functions for density and molar volume calculation.
/// </summary>
public static class DensityFunctions
{
    [ExcelUDF(
        UnicodeName = "PO.EoS.Rho.PR",
        Description = "Calculates density using Peng-Robinson EoS, [kg/m3].")]
    public static double DensityPR(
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
        // Parsing order sets which error the user sees first. A props range under 4 columns fails
        // before a wrong-size kij, and that fails before a bad phase letter.
        var components = ArrayHelpers.ParsePropsArray(props);
        // The expected kij size comes from the props row count, not from the length of zi.
        var kijMatrix = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        // Accepts 'V' or 'L' in either case; anything else, including an empty cell, throws.
        var phaseEnum = ArrayHelpers.ValidatePhase(phase);

        var mixture = Mixture.FromFractions(components, z);
        // Phase selection happens inside Density, so no root index is picked here.
        return CubicEoSBuilder.PengRobinson(components, kijMatrix).Density(temperature, pressure, mixture, phaseEnum);
    }

    [ExcelUDF(
        UnicodeName = "PO.EoS.Rho.SRK",
        Description = "Calculates density using SRK EoS, [kg/m3].")]
    public static double DensitySRK(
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
        // Same parsing steps and error order as DensityPR.
        var components = ArrayHelpers.ParsePropsArray(props);
        var kijMatrix = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var phaseEnum = ArrayHelpers.ValidatePhase(phase);

        var mixture = Mixture.FromFractions(components, z);
        // Same as DensityPR but with the SRK builder.
        return CubicEoSBuilder.SRK(components, kijMatrix).Density(temperature, pressure, mixture, phaseEnum);
    }

    [ExcelUDF(
        UnicodeName = "PO.EoS.Vm.PR",
        Description = "Calculates molar volume using Peng-Robinson EoS, [m3/mol].")]
    public static double MolarVolumePR(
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
        // MolarVolume takes no phase and returns an array of volumes, so the choice is made below.
        var vms = CubicEoSBuilder.PengRobinson(components, kijMatrix).MolarVolume(temperature, pressure, mixture);

        // First entry for liquid, last for vapor; with one volume in the array both pick it.
        return phaseEnum switch
        {
            Mimebex.Engineering.Thermodynamics.Eos.Phase.Liquid => vms[0],
            _ => vms[^1],
        };
    }

    [ExcelUDF(
        UnicodeName = "PO.EoS.Vm.SRK",
        Description = "Calculates molar volume using SRK EoS, [m3/mol].")]
    public static double MolarVolumeSRK(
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
        // Components are named C1 to CN; only their numeric properties matter to the EoS.
        var components = ArrayHelpers.ParsePropsArray(props);
        var kijMatrix = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var phaseEnum = ArrayHelpers.ValidatePhase(phase);

        var mixture = Mixture.FromFractions(components, z);
        // Same as MolarVolumePR but with the SRK builder, followed by the same index selection.
        var vms = CubicEoSBuilder.SRK(components, kijMatrix).MolarVolume(temperature, pressure, mixture);

        return phaseEnum switch
        {
            Mimebex.Engineering.Thermodynamics.Eos.Phase.Liquid => vms[0],
            _ => vms[^1],
        };
    }
}
