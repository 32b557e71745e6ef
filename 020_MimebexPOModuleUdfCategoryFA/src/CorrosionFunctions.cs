/*
 * Exposes CO2 corrosion calculations as Excel worksheet functions. Each function is a one-line
 * wrapper that passes its arguments unchanged to the matching Corrosion method, and each registers
 * under a name from FaFunctionNames. The outputs chain by unit: Co2Pressure gives psi for the pCO2
 * inputs of Co2Rate and Co2Fugacity, and the mm/yr rate from Co2Rate feeds Inhibited, Allowance
 * and Severity.
 */
using System.Reflection;
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.FA;

namespace Mimebex.PO.Module.Udf.Category.FA;

/// <summary>
/// Corrosion rate calculations using de Waard-Milliams correlation
/// and other industry-standard methods.
/// </summary>
public static class CorrosionFunctions
{
    #region CO2 Corrosion Functions

    /// <summary>
    /// Takes temperature first and partial pressure second, the reverse of Co2Fugacity. Both are
    /// doubles, so swapped Excel arguments give a different number rather than an error.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.CorrosionCrCo2,
        Description = "Calculates CO2 corrosion rate using de Waard-Milliams correlation, [mm/yr].")]
    public static double Co2Rate(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [degF].")]
        double temperature,
        [ExcelUDFParameter(UnicodeName = "pCO2", Description = "CO2 partial pressure, [psi].")]
        double co2PartialPressure)
    {
        return Corrosion.Co2RateDeWaard(temperature, co2PartialPressure);
    }

    [ExcelUDF(
        UnicodeName = FaFunctionNames.CorrosionPpCo2,
        Description = "Calculates CO2 partial pressure from total pressure and mole fraction, [psi].")]
    public static double Co2Pressure(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Total pressure, [psi].")]
        double totalPressure,
        [ExcelUDFParameter(UnicodeName = "yCO2", Description = "CO2 mole fraction in gas, [fraction].")]
        double co2MoleFraction)
    {
        return Corrosion.Co2PartialPressure(totalPressure, co2MoleFraction);
    }

    /// <summary>
    /// Argument order here is pressure then temperature. The psi and degF values reach
    /// Corrosion.Co2Fugacity exactly as typed, with no unit change.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.CorrosionFugCo2,
        Description = "Calculates CO2 fugacity for accurate corrosion predictions, [psi].")]
    public static double Co2Fugacity(
        [ExcelUDFParameter(UnicodeName = "pCO2", Description = "CO2 partial pressure, [psi].")]
        double co2PartialPressure,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [degF].")]
        double temperature)
    {
        return Corrosion.Co2Fugacity(co2PartialPressure, temperature);
    }

    #endregion

    #region Corrosion Inhibition Functions

    /// <summary>
    /// Efficiency is documented as a fraction, and it is passed on unscaled, so a percentage typed
    /// as 90 reaches Corrosion.InhibitedRate as 90, not 0.9.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.CorrosionCrInh,
        Description = "Calculates inhibited corrosion rate, [mm/yr].")]
    public static double Inhibited(
        [ExcelUDFParameter(UnicodeName = "CR", Description = "Uninhibited corrosion rate, [mm/yr].")]
        double uninhibitedRate,
        [ExcelUDFParameter(UnicodeName = "eff", Description = "Inhibitor efficiency, [fraction].")]
        double inhibitorEfficiency)
    {
        return Corrosion.InhibitedRate(uninhibitedRate, inhibitorEfficiency);
    }

    #endregion

    #region Design Functions

    /// <summary>
    /// A rate in mm/yr over a life in years gives an allowance in mm. The life must be in years to
    /// match, since neither value is converted here.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.CorrosionCa,
        Description = "Calculates required corrosion allowance, [mm].")]
    public static double Allowance(
        [ExcelUDFParameter(UnicodeName = "CR", Description = "Corrosion rate, [mm/yr].")]
        double corrosionRate,
        [ExcelUDFParameter(UnicodeName = "life", Description = "Design life, [a].")]
        double designLife)
    {
        return Corrosion.CorrosionAllowance(corrosionRate, designLife);
    }

    #endregion

    #region Classification Functions

    /// <summary>
    /// Returns a text label, so the cell holds a string. The class boundaries are set inside
    /// Corrosion.SeverityClassification.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.CorrosionSeverity,
        Description = "Returns corrosion severity classification (Low/Medium/High/Severe).")]
    public static string Severity(
        [ExcelUDFParameter(UnicodeName = "CR", Description = "Corrosion rate, [mm/yr].")]
        double corrosionRate)
    {
        return Corrosion.SeverityClassification(corrosionRate);
    }

    #endregion
}
