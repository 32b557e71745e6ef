/*
 * Computes bubble and dew points of a mixture for worksheets, either pressure at a given
 * temperature or temperature at a given pressure, under Peng-Robinson or SRK. All eight public
 * functions follow one pipeline: parse props into components, parse or default kij to N×N, build
 * the mixture from the mole fractions, build the cubic EoS, and wrap the EoS and mixture in a
 * Saturation solver. Each then calls one of BubbleP, DewP, BubbleT or DewT. The result passes
 * through Answered, which turns a refusal or a non-converged solve into a
 * PhysicsConstraintException, so no unconverged number is returned to the sheet. Kelvin and Pascal
 * format the fixed state for that message.
 */
using Mimebex.Engineering.Core.Exceptions;
using Mimebex.Engineering.Thermodynamics.Eos.Builders;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Excel.Functions.Core;
using static System.FormattableString;

namespace Mimebex.PO.Module.Udf.Category.EoS;

/// <summary>Bubble and dew point worksheet functions, in either variable (P known, or T known).</summary>
public static class SaturationFunctions
{
    /// <summary>Bubble point pressure (Peng-Robinson).</summary>
    [ExcelUDF(
        UnicodeName = EosFunctionNames.BubbleP_PR,
        Description = "Calculates bubble point pressure using Peng-Robinson EoS, [Pa].")]
    public static double BubblePressurePR(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,]? kij)
    {
        // Components must be parsed first because their count sizes the kij matrix on the next
        // line.
        var components = ArrayHelpers.ParsePropsArray(props);
        // An omitted kij arrives as null and is passed through with N; the parameter description
        // states that this gives default zeros.
        var interaction = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        // Fractions and components come from separate ranges, so z must list components in the
        // same row order as props.
        var mixture = Mixture.FromFractions(components, z);
        // The same components and interaction matrix feed the EoS, and through the mixture, the
        // solver.
        var saturation = new Saturation(CubicEoSBuilder.PengRobinson(components, interaction), mixture);
        // Only P is taken from the result. The temperature is formatted only for the message that
        // Answered throws on failure.
        return Answered(saturation.BubbleP(temperature), "bubble point pressure", Kelvin(temperature)).P;
    }

    /// <summary>Bubble point pressure (SRK).</summary>
    [ExcelUDF(
        UnicodeName = EosFunctionNames.BubbleP_SRK,
        Description = "Calculates bubble point pressure using SRK EoS, [Pa].")]
    public static double BubblePressureSRK(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,]? kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var interaction = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var mixture = Mixture.FromFractions(components, z);
        // This is the same pipeline as the Peng-Robinson version; only the EoS builder differs.
        var saturation = new Saturation(CubicEoSBuilder.SRK(components, interaction), mixture);
        // The message text and the returned field match BubblePressurePR, so a failure reads the
        // same under either model.
        return Answered(saturation.BubbleP(temperature), "bubble point pressure", Kelvin(temperature)).P;
    }

    /// <summary>Dew point pressure (Peng-Robinson).</summary>
    [ExcelUDF(
        UnicodeName = EosFunctionNames.DewP_PR,
        Description = "Calculates dew point pressure using Peng-Robinson EoS, [Pa].")]
    public static double DewPressurePR(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,]? kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var interaction = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var mixture = Mixture.FromFractions(components, z);
        // Dew rather than bubble: the solver is built identically and only the call on the next
        // line changes.
        var saturation = new Saturation(CubicEoSBuilder.PengRobinson(components, interaction), mixture);
        // The quantity text passed to Answered changes with the call so that the message names a
        // dew point.
        return Answered(saturation.DewP(temperature), "dew point pressure", Kelvin(temperature)).P;
    }

    /// <summary>Dew point pressure (SRK).</summary>
    [ExcelUDF(
        UnicodeName = EosFunctionNames.DewP_SRK,
        Description = "Calculates dew point pressure using SRK EoS, [Pa].")]
    public static double DewPressureSRK(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [K].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,]? kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var interaction = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var mixture = Mixture.FromFractions(components, z);
        // SRK counterpart of DewPressurePR.
        var saturation = new Saturation(CubicEoSBuilder.SRK(components, interaction), mixture);
        return Answered(saturation.DewP(temperature), "dew point pressure", Kelvin(temperature)).P;
    }

    /// <summary>Bubble point temperature at a given pressure (Peng-Robinson).</summary>
    [ExcelUDF(
        UnicodeName = EosFunctionNames.BubbleT_PR,
        Description = "Calculates bubble point temperature using Peng-Robinson EoS, [K].")]
    public static double BubbleTemperaturePR(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,]? kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var interaction = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var mixture = Mixture.FromFractions(components, z);
        // For the temperature variants, pressure is the input and the solver searches in
        // temperature.
        var saturation = new Saturation(CubicEoSBuilder.PengRobinson(components, interaction), mixture);
        // T is returned, and the fixed state in any message is the pressure, shown in both Pa and
        // MPa.
        return Answered(saturation.BubbleT(pressure), "bubble point temperature", Pascal(pressure)).T;
    }

    /// <summary>Bubble point temperature at a given pressure (SRK).</summary>
    [ExcelUDF(
        UnicodeName = EosFunctionNames.BubbleT_SRK,
        Description = "Calculates bubble point temperature using SRK EoS, [K].")]
    public static double BubbleTemperatureSRK(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,]? kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var interaction = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var mixture = Mixture.FromFractions(components, z);
        // SRK counterpart of BubbleTemperaturePR.
        var saturation = new Saturation(CubicEoSBuilder.SRK(components, interaction), mixture);
        return Answered(saturation.BubbleT(pressure), "bubble point temperature", Pascal(pressure)).T;
    }

    /// <summary>Dew point temperature at a given pressure (Peng-Robinson).</summary>
    [ExcelUDF(
        UnicodeName = EosFunctionNames.DewT_PR,
        Description = "Calculates dew point temperature using Peng-Robinson EoS, [K].")]
    public static double DewTemperaturePR(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,]? kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var interaction = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var mixture = Mixture.FromFractions(components, z);
        // Dew temperature under Peng-Robinson; only the DewT call and message text differ from the
        // bubble version.
        var saturation = new Saturation(CubicEoSBuilder.PengRobinson(components, interaction), mixture);
        return Answered(saturation.DewT(pressure), "dew point temperature", Pascal(pressure)).T;
    }

    /// <summary>Dew point temperature at a given pressure (SRK).</summary>
    [ExcelUDF(
        UnicodeName = EosFunctionNames.DewT_SRK,
        Description = "Calculates dew point temperature using SRK EoS, [K].")]
    public static double DewTemperatureSRK(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [Pa].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "zi", Description = "Mole fractions (N×1 range, must sum to 1.0).")] double[] z,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw).")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "kij", Description = "Binary interaction parameter matrix (N×N). Omit in formula for default zeros.")] double[,]? kij)
    {
        var components = ArrayHelpers.ParsePropsArray(props);
        var interaction = ArrayHelpers.ParseKijMatrix(kij, components.Length);
        var mixture = Mixture.FromFractions(components, z);
        // SRK counterpart of DewTemperaturePR.
        var saturation = new Saturation(CubicEoSBuilder.SRK(components, interaction), mixture);
        return Answered(saturation.DewT(pressure), "dew point temperature", Pascal(pressure)).T;
    }

    /// <summary>A point refused is a message for the call; one that simply did not converge is an error for the result this call returns.</summary>
    private static SaturationResult Answered(SaturationResult result, string quantity, string state)
    {
        // A refusal is checked before convergence, so its own message is thrown unchanged whatever
        // the Converged flag says.
        if (result.Refusal is not null)
        {
            throw new PhysicsConstraintException(result.Refusal);
        }

        // A converged result is returned as is. Otherwise the message names the quantity and the
        // fixed state, for example "No dew point pressure at 300 K: the saturation solve did not
        // converge."
        return result.Converged
            ? result
            : throw new PhysicsConstraintException(
                $"No {quantity} at {state}: the saturation solve did not converge. The state may lie outside the fluid's two-phase envelope.");
    }

    /// <summary>
    /// Invariant culture fixes the separators whatever the workbook locale. With decimals optional,
    /// 1234.567 becomes "1,234.57 K" and 300 becomes "300 K".
    /// </summary>
    private static string Kelvin(double temperature) => Invariant($"{temperature:#,0.##} K");

    /// <summary>
    /// The pressure is shown whole in Pa and with up to three decimals in MPa; 2500000 gives
    /// "2,500,000 Pa (2.5 MPa)".
    /// </summary>
    private static string Pascal(double pressure) => Invariant($"{pressure:#,0} Pa ({pressure / 1e6:#,0.###} MPa)");
}
