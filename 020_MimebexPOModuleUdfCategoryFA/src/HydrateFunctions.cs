/*
 * Exposes gas hydrate calculations as Excel worksheet functions, each passing its arguments
 * unchanged to one Hydrate method. The functions pair up as inverses: EquilibriumTemperature with
 * EquilibriumPressure per their descriptions, and TempDepression with Concentration for a given
 * inhibitor. A sheet can chain them, feeding EquilibriumTemperature into Subcooling, the needed
 * depression into a Concentration function, and that weight percent into MethanolRate or MegRate.
 */
using System.Reflection;
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.FA;

namespace Mimebex.PO.Module.Udf.Category.FA;

/// <summary>
/// Hydrate formation and inhibition calculations.
/// </summary>
public static class HydrateFunctions
{
    #region Hydrate Formation Functions

    /// <summary>
    /// One of only three functions in this class marked Memoized. Its description gives a reference
    /// point of 1,000 psia at gravity 0.8 yielding 67.6 degF, and limits gravity to 0.5 to 1.8.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydrateTeq,
        Description = "Calculates the hydrate formation temperature of a sweet gas with free water from its gravity (Towler-Mokhatab 2005 fit of the Katz chart; no N2, CO2, H2S or inhibitor correction). At 1,000 psia, gravity 0.8: 67.6 degF vs 66 degF on Ahmed's chart, [degF].")]
    [Memoized]
    public static double EquilibriumTemperature(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [psi].")]
        double pressure,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air = 1.0), 0.5 to 1.8, [dimensionless].")]
        double gasSpecificGravity)
    {
        return Hydrate.EquilibriumTemperature(pressure, gasSpecificGravity);
    }

    /// <summary>
    /// Takes temperature first, the reverse argument order of EquilibriumTemperature. Its
    /// description gives 60 degF at gravity 0.7 yielding 721 psia.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydratePeq,
        Description = "Calculates the hydrate formation pressure of a sweet gas with free water, the inverse of PO.FA.Hydrate.Teq (Towler-Mokhatab Katz-chart fit; no N2, CO2, H2S or inhibitor correction). At 60 degF, gravity 0.7: 721 psia vs 680 psia on Ahmed's chart, [psi].")]
    [Memoized]
    public static double EquilibriumPressure(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [degF].")]
        double temperature,
        [ExcelUDFParameter(UnicodeName = "SG_gas", Description = "Gas specific gravity (air = 1.0), 0.5 to 1.8, [dimensionless].")]
        double gasSpecificGravity)
    {
        return Hydrate.EquilibriumPressure(temperature, gasSpecificGravity);
    }

    /// <summary>
    /// Unlike EquilibriumPressure, this takes the gravity of the C1 to nC4 formers only, plus the
    /// C5+ to formers molar ratio, which is 0 for a dry gas. The description limits the fit to 32
    /// to 68 degF.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydratePeqByOstergaard,
        Description = "Calculates the hydrate dissociation pressure of a hydrocarbon fluid, black oil to lean gas, by Østergaard et al. (2000), fitted over 32 to 68 degF, with no N2, CO2 or inhibitor correction, [psi].")]
    [Memoized]
    public static double EquilibriumPressureByOstergaard(
        [ExcelUDFParameter(UnicodeName = "T", Description = "Temperature, [degF].")]
        double temperature,
        [ExcelUDFParameter(UnicodeName = "SG_h", Description = "Gravity of the hydrate formers C1 to nC4, sum of yi·Mi over C1–nC4 divided by 28.96, 0.5 to 1.8, [dimensionless].")]
        double hydrateFormerGravity,
        [ExcelUDFParameter(UnicodeName = "Fm", Description = "Molar ratio of non-formers (C5+) to formers (C1–nC4); 0 for a dry gas, [dimensionless].")]
        double nonFormerRatio)
    {
        return Hydrate.EquilibriumPressureByOstergaard(temperature, hydrateFormerGravity, nonFormerRatio);
    }

    #endregion

    #region Temperature Depression Functions

    /// <summary>
    /// General form, where the caller supplies molecular weight and constant; the description names
    /// 2335 for methanol and 2700 for MEG. W is a weight percent, so 20 means 20%, not 0.2.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydrateDt,
        Description = "Calculates temperature depression from inhibitor using Hammerschmidt equation, [deltaF].")]
    public static double TempDepression(
        [ExcelUDFParameter(UnicodeName = "W", Description = "Inhibitor concentration in aqueous phase, by weight, [%].")]
        double inhibitorConcentration,
        [ExcelUDFParameter(UnicodeName = "M", Description = "Inhibitor molecular weight, [g/mol].")]
        double molecularWeight,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Hammerschmidt constant (2335 for methanol, 2700 for MEG), [deltaF.g/mol].")]
        double hammerschmidtConstant)
    {
        return Hydrate.TemperatureDepression(inhibitorConcentration, molecularWeight, hammerschmidtConstant);
    }

    /// <summary>
    /// Fixes the inhibitor as methanol and takes only W. The constant and molecular weight are left
    /// to Hydrate.TemperatureDepressionMethanol.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydrateDtMeOH,
        Description = "Calculates temperature depression from methanol using Hammerschmidt equation, [deltaF].")]
    public static double TempDepressionMethanol(
        [ExcelUDFParameter(UnicodeName = "W", Description = "Methanol concentration in aqueous phase, by weight, [%].")]
        double methanolConcentration)
    {
        return Hydrate.TemperatureDepressionMethanol(methanolConcentration);
    }

    /// <summary>
    /// MEG counterpart of the methanol shortcut; its values are held in
    /// Hydrate.TemperatureDepressionMeg.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydrateDtMeg,
        Description = "Calculates temperature depression from MEG using Hammerschmidt equation, [deltaF].")]
    public static double TempDepressionMeg(
        [ExcelUDFParameter(UnicodeName = "W", Description = "MEG concentration in aqueous phase, by weight, [%].")]
        double megConcentration)
    {
        return Hydrate.TemperatureDepressionMeg(megConcentration);
    }

    #endregion

    #region Inhibitor Concentration Functions

    /// <summary>
    /// Reverses TempDepression: given the depression wanted and the same M and K, it returns the
    /// weight percent expected to produce it.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydrateConc,
        Description = "Calculates required inhibitor concentration for target temperature depression, by weight, [%].")]
    public static double Concentration(
        [ExcelUDFParameter(UnicodeName = "dT", Description = "Target temperature depression, [deltaF].")]
        double targetDepression,
        [ExcelUDFParameter(UnicodeName = "M", Description = "Inhibitor molecular weight, [g/mol].")]
        double molecularWeight,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Hammerschmidt constant (2335 for methanol, 2700 for MEG), [deltaF.g/mol].")]
        double hammerschmidtConstant)
    {
        return Hydrate.RequiredConcentration(targetDepression, molecularWeight, hammerschmidtConstant);
    }

    /// <summary>
    /// Methanol form of Concentration. Its weight-percent result is the W input of MethanolRate.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydrateConcMeOH,
        Description = "Calculates required methanol concentration for target temperature depression, by weight, [%].")]
    public static double ConcentrationMethanol(
        [ExcelUDFParameter(UnicodeName = "dT", Description = "Target temperature depression, [deltaF].")]
        double targetDepression)
    {
        return Hydrate.RequiredMethanolConcentration(targetDepression);
    }

    /// <summary>
    /// MEG form of Concentration. Feed its result to MegRate, not MethanolRate, since the two rate
    /// functions are separate.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydrateConcMeg,
        Description = "Calculates required MEG concentration for target temperature depression, by weight, [%].")]
    public static double ConcentrationMeg(
        [ExcelUDFParameter(UnicodeName = "dT", Description = "Target temperature depression, [deltaF].")]
        double targetDepression)
    {
        return Hydrate.RequiredMegConcentration(targetDepression);
    }

    #endregion

    #region Calculation Helper Functions

    /// <summary>
    /// Argument order is hydrate temperature, then operating temperature. Per the description, 67.6
    /// degF and 50 degF give 17.6 deltaF, and a positive value means operation below the hydrate
    /// temperature.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydrateDtSub,
        Description = "Calculates subcooling (hydrate formation temp minus operating temp), [deltaF].")]
    public static double Subcooling(
        [ExcelUDFParameter(UnicodeName = "T_hyd", Description = "Hydrate formation temperature, [degF].")]
        double hydrateFormationTemp,
        [ExcelUDFParameter(UnicodeName = "T_op", Description = "Operating temperature, [degF].")]
        double operatingTemp)
    {
        return Hydrate.Subcooling(hydrateFormationTemp, operatingTemp);
    }

    #endregion

    #region Injection Rate Functions

    /// <summary>
    /// Water rate is in bbl/d while the result is in gal/day, and W is the weight percent from
    /// ConcentrationMethanol. Any unit change happens in Hydrate.MethanolInjectionRate.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydrateQinjMeOH,
        Description = "Calculates methanol injection rate required, [gal/day].")]
    public static double MethanolRate(
        [ExcelUDFParameter(UnicodeName = "Qw", Description = "Water production rate, [bbl/d].")]
        double waterRate,
        [ExcelUDFParameter(UnicodeName = "W", Description = "Required methanol concentration, by weight, [%].")]
        double concentration)
    {
        return Hydrate.MethanolInjectionRate(waterRate, concentration);
    }

    /// <summary>
    /// Same inputs as MethanolRate but for MEG. A methanol concentration passed here still yields a
    /// number, so the inhibitor must match by hand.
    /// </summary>
    [ExcelUDF(
        UnicodeName = FaFunctionNames.HydrateQinjMeg,
        Description = "Calculates MEG injection rate required, [gal/day].")]
    public static double MegRate(
        [ExcelUDFParameter(UnicodeName = "Qw", Description = "Water production rate, [bbl/d].")]
        double waterRate,
        [ExcelUDFParameter(UnicodeName = "W", Description = "Required MEG concentration, by weight, [%].")]
        double concentration)
    {
        return Hydrate.MegInjectionRate(waterRate, concentration);
    }

    #endregion
}
