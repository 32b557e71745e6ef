/*
 * Excel worksheet functions that evaluate component fugacity coefficients, fugacities and K-values
 * for a mixture with the Peng-Robinson or SRK cubic equation of state. The six entry points differ
 * only in the builder and in the quantity asked of the built equation of state. Each one parses
 * props into components first, because the kij matrix is parsed against their count, then builds
 * the mixture and the equation of state and returns the double array from that call directly. The
 * fugacity functions also turn the phase text into a phase value. The K-value functions instead
 * take a liquid and a vapor composition and check both lengths against props.
 */
using System;
using System.Collections.Immutable;
using Mimebex.Excel.Functions.Core;
using ThermoEos = Mimebex.Engineering.Thermodynamics.Eos;
using ThermoModels = Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.PO.Module.Udf.Category.EoS;

public static class FugacityFunctions
{
    [ExcelUDF(UnicodeName = "PO.EoS.Phi.PR",
        Description = "Calculates the fugacity coefficient of every component using Peng-Robinson EoS, [dimensionless]. Returns a column, one value per component in the order of zi and props.")]
    public static double[] FugacityCoeffPR(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "phase", Description = "'V' for vapor, 'L' for liquid.")] string phase,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,] kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var kij2 = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        // ValidatePhase handles the phase text before the mixture is built, and its result is the
        // phase argument passed to the fugacity call below.
        var thermoPhase = ArrayHelpers.ValidatePhase(phase);
        var mixture = ThermoModels.Mixture.FromFractions(components, z);

        var eos = ThermoEos.Builders.CubicEoSBuilder.PengRobinson(components, kij2);
        // Returns one coefficient per component for the chosen phase, at T in K and P in Pa. It is
        // returned as a plain double[] without ExcelSpillArray, unlike the flash and envelope
        // outputs.
        return eos.FugacityCoefficient(temperature, pressure, mixture, thermoPhase);
    }

    [ExcelUDF(UnicodeName = "PO.EoS.Phi.SRK",
        Description = "Calculates the fugacity coefficient of every component using SRK EoS, [dimensionless]. Returns a column, one value per component in the order of zi and props.")]
    public static double[] FugacityCoeffSRK(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "phase", Description = "'V' for vapor, 'L' for liquid.")] string phase,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,] kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var kij2 = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var thermoPhase = ArrayHelpers.ValidatePhase(phase);
        var mixture = ThermoModels.Mixture.FromFractions(components, z);

        // This builder call is the only line that differs from FugacityCoeffPR.
        var eos = ThermoEos.Builders.CubicEoSBuilder.SRK(components, kij2);
        return eos.FugacityCoefficient(temperature, pressure, mixture, thermoPhase);
    }

    [ExcelUDF(UnicodeName = "PO.EoS.Fug.PR",
        Description = "Calculates the fugacity of every component using Peng-Robinson EoS, [Pa]. Returns a column, one value per component in the order of zi and props.")]
    public static double[] FugacityPR(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "phase", Description = "'V' for vapor, 'L' for liquid.")] string phase,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,] kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var kij2 = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var thermoPhase = ArrayHelpers.ValidatePhase(phase);
        var mixture = ThermoModels.Mixture.FromFractions(components, z);

        var eos = ThermoEos.Builders.CubicEoSBuilder.PengRobinson(components, kij2);
        // Fugacity is asked of the same equation of state, mixture and phase as in
        // FugacityCoeffPR, and returns pressures in Pa according to the function description.
        return eos.Fugacity(temperature, pressure, mixture, thermoPhase);
    }

    [ExcelUDF(UnicodeName = "PO.EoS.Fug.SRK",
        Description = "Calculates the fugacity of every component using SRK EoS, [Pa]. Returns a column, one value per component in the order of zi and props.")]
    public static double[] FugacitySRK(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "phase", Description = "'V' for vapor, 'L' for liquid.")] string phase,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,] kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var kij2 = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var thermoPhase = ArrayHelpers.ValidatePhase(phase);
        var mixture = ThermoModels.Mixture.FromFractions(components, z);

        // The SRK builder is the only difference from FugacityPR.
        var eos = ThermoEos.Builders.CubicEoSBuilder.SRK(components, kij2);
        return eos.Fugacity(temperature, pressure, mixture, thermoPhase);
    }

    [ExcelUDF(UnicodeName = "PO.EoS.Ki.PR",
        Description = "Calculates K-values (equilibrium ratios Ki = φL/φV) using Peng-Robinson EoS, [dimensionless]. Returns a column, one value per component in the order of x, y and props.")]
    public static double[] KValuesPR(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "x", Description = "Liquid mole fractions (N×1 range).")] double[] x,
        [ExcelUDFParameter(UnicodeName = "y", Description = "Vapor mole fractions (N×1 range).")] double[] y,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,] kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var kij2 = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        // The lengths are checked before either mixture is built, because both compositions pair
        // with the same component list. A mismatch in x or in y raises one message that names all
        // three ranges.
        if (components.Length != x.Length || components.Length != y.Length)
            throw new ArgumentException("Liquid fractions, vapor fractions, and props must have the same number of rows.");
        // The liquid and vapor mixtures share the component list, so their fractions line up row
        // by row with props.
        var mixtureL = ThermoModels.Mixture.FromFractions(components, x);
        var mixtureV = ThermoModels.Mixture.FromFractions(components, y);

        var eos = ThermoEos.Builders.CubicEoSBuilder.PengRobinson(components, kij2);
        // KValues receives the liquid mixture first and the vapor mixture second. According to the
        // description, each Ki is the ratio φL/φV of the two fugacity coefficients at T and P.
        return eos.KValues(temperature, pressure, mixtureL, mixtureV);
    }

    [ExcelUDF(UnicodeName = "PO.EoS.Ki.SRK",
        Description = "Calculates K-values (equilibrium ratios Ki = φL/φV) using SRK EoS, [dimensionless]. Returns a column, one value per component in the order of x, y and props.")]
    public static double[] KValuesSRK(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "x", Description = "Liquid mole fractions (N×1 range).")] double[] x,
        [ExcelUDFParameter(UnicodeName = "y", Description = "Vapor mole fractions (N×1 range).")] double[] y,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,] kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var kij2 = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        // This is the same length check as in KValuesPR and runs before either mixture exists.
        if (components.Length != x.Length || components.Length != y.Length)
            throw new ArgumentException("Liquid fractions, vapor fractions, and props must have the same number of rows.");
        var mixtureL = ThermoModels.Mixture.FromFractions(components, x);
        var mixtureV = ThermoModels.Mixture.FromFractions(components, y);

        // The SRK builder is the only difference from KValuesPR.
        var eos = ThermoEos.Builders.CubicEoSBuilder.SRK(components, kij2);
        return eos.KValues(temperature, pressure, mixtureL, mixtureV);
    }
}
