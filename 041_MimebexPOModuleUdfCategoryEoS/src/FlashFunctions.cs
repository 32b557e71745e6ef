/*
 * Excel worksheet functions that run a pressure-temperature flash of a feed mixture with the
 * Peng-Robinson or SRK cubic equation of state. Each entry point parses props into components,
 * parses kij against the component count, builds the feed mixture and the equation of state, and
 * calls FlashCalculator.CalculateDefault at the given T and P. The resulting PhaseEquilibrium goes
 * to FormatFlashOutput. The output text is upper-cased first, so 'x', 'y' and 'v' are accepted,
 * and it selects either a scalar phase fraction or a column with one value per component.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Mimebex.Excel.Functions.Core;
using Mimebex.XllExpress.Aspects;
using ThermoEos = Mimebex.Engineering.Thermodynamics.Eos;
using ThermoFlash = Mimebex.Engineering.Thermodynamics.Flash;
using ThermoModels = Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.PO.Module.Udf.Category.EoS;

public static class FlashFunctions
{
    [ExcelUDF(UnicodeName = "PO.EoS.Flash.PR",
        Description = "PT Flash calculation using Peng-Robinson EoS. Returns V (vapor fraction), L (liquid fraction), x (liquid composition), y (vapor composition), or K (K-values) by output; x, y and K are each a column, one value per component in the order of zi and props.")]
    public static object FlashPR(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Feed mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "output", Description = "'V' for vapor fraction, 'L' for liquid fraction, 'x' for liquid composition, 'y' for vapor composition, 'K' for K-values.")] string output,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,] kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var kij2 = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var mixture = ThermoModels.Mixture.FromFractions(components, z);

        var eos = ThermoEos.Builders.CubicEoSBuilder.PengRobinson(components, kij2);
        // The flash takes T in K and P in Pa, the units the parameter descriptions give.
        var result = ThermoFlash.FlashCalculator.CalculateDefault(eos, mixture, temperature, pressure);

        // Upper-casing is the only normalisation here. Spaces are not removed as they are in the
        // envelope functions, so ' V' falls through to the unknown-output error.
        return FormatFlashOutput(result, output.ToUpperInvariant());
    }

    [ExcelUDF(UnicodeName = "PO.EoS.Flash.SRK",
        Description = "PT Flash calculation using SRK EoS. Returns V (vapor fraction), L (liquid fraction), x (liquid composition), y (vapor composition), or K (K-values) by output; x, y and K are each a column, one value per component in the order of zi and props.")]
    public static object FlashSRK(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Feed mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "output", Description = "'V' for vapor fraction, 'L' for liquid fraction, 'x' for liquid composition, 'y' for vapor composition, 'K' for K-values.")] string output,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,] kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var kij2 = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var mixture = ThermoModels.Mixture.FromFractions(components, z);

        // This builder call is the only line that differs from FlashPR.
        var eos = ThermoEos.Builders.CubicEoSBuilder.SRK(components, kij2);
        var result = ThermoFlash.FlashCalculator.CalculateDefault(eos, mixture, temperature, pressure);

        return FormatFlashOutput(result, output.ToUpperInvariant());
    }

    private static object FormatFlashOutput(ThermoModels.PhaseEquilibrium result, string output)
    {
        // V and L come back as single values. x, y and K come back as columns built by
        // ExcelSpillArray.ToColumnArray, one row per array element.
        return output switch
        {
            "V" => result.V,
            "L" => result.L,
            "X" => ExcelSpillArray.ToColumnArray(result.Liquid.Mixture.GetMoleFractions()),
            "Y" => ExcelSpillArray.ToColumnArray(result.Vapor.Mixture.GetMoleFractions()),
            "K" => ExcelSpillArray.ToColumnArray(result.K.ToArray()),
            _ => throw new ArgumentException($"Unknown output type '{output}'. Use 'V', 'L', 'x', 'y', or 'K'.")
        };
    }
}
