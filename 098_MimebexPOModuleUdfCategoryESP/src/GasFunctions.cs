/*
 * Wraps the gas-handling calculations of Engineering.AL.ESP.Gas as worksheet functions. Each one
 * passes its inputs on and returns the library result, with no state or checks of its own. Intake
 * rates come from Qg.Free and Ql.Total, and Void turns intake rates into a gas void fraction.
 * Void.Full takes the field inputs of both rate functions in one call. That fraction is the
 * lambda_g input of RhoMix, Dunbar.Factor, Sep.Eff and Recommendation. Sep.Eff's result, together
 * with the inlet fraction, gives the fraction after separation through Void.PostSep.
 */
using System;
using System.Linq;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.ESP;

/// <summary>
/// Gas handling calculation functions for ESP systems.
/// </summary>
public static class GasFunctions
{
    [ExcelUDF(UnicodeName = "PO.ESP.Gas.Qg.Free", Description = "Calculates free gas rate at pump intake conditions, [rcf/d].")]
    public static double GasFreeGasRate(
        [ExcelUDFParameter(UnicodeName = "Qo", Description = "Oil rate at standard conditions, [STB/d].")] double oilRate,
        [ExcelUDFParameter(UnicodeName = "GOR", Description = "Producing gas-oil ratio, [SCF/STB].")] double gor,
        [ExcelUDFParameter(UnicodeName = "Rs", Description = "Solution GOR at intake P,T, [SCF/STB].")] double solutionGor,
        [ExcelUDFParameter(UnicodeName = "Bg", Description = "Gas FVF at intake P,T, [rcf/scf].")] double gasFvf)
    {
        // Qo and GOR are at standard conditions, while Rs and Bg must both be taken at the same
        // intake pressure and temperature.
        return Engineering.AL.ESP.Gas.FreeGasRate(oilRate, gor, solutionGor, gasFvf);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Gas.Ql.Total", Description = "Calculates total liquid rate at pump intake, [bbl/d].")]
    public static double GasTotalLiquidRate(
        [ExcelUDFParameter(UnicodeName = "Qo", Description = "Oil rate, [STB/d].")] double oilRate,
        [ExcelUDFParameter(UnicodeName = "Qw", Description = "Water rate, [STB/d].")] double waterRate,
        [ExcelUDFParameter(UnicodeName = "Bo", Description = "Oil FVF at intake, [bbl/STB].")] double oilFvf,
        [ExcelUDFParameter(UnicodeName = "Bw", Description = "Water FVF at intake, [bbl/STB].")] double waterFvf)
    {
        // Arguments go out in the order oil rate, water rate, Bo, Bw, the same order as the
        // parameter list.
        return Engineering.AL.ESP.Gas.TotalLiquidRate(oilRate, waterRate, oilFvf, waterFvf);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Gas.Void", Description = "Calculates gas void fraction at pump intake, [fraction].")]
    public static double GasVoidFraction(
        [ExcelUDFParameter(UnicodeName = "Qg_intake", Description = "Free gas rate at intake, [bbl/d].")] double gasRateAtIntake,
        [ExcelUDFParameter(UnicodeName = "Ql_intake", Description = "Total liquid rate at intake, [bbl/d].")] double liquidRateAtIntake)
    {
        // Both rates must already be at intake conditions and in bbl/d. Nothing is converted here.
        return Engineering.AL.ESP.Gas.VoidFraction(gasRateAtIntake, liquidRateAtIntake);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Gas.Void.Full", Description = "Complete gas void fraction calculation from field data, [fraction].")]
    public static double GasVoidFractionFull(
        [ExcelUDFParameter(UnicodeName = "Qo", Description = "Oil rate, [STB/d].")] double oilRate,
        [ExcelUDFParameter(UnicodeName = "Qw", Description = "Water rate, [STB/d].")] double waterRate,
        [ExcelUDFParameter(UnicodeName = "GOR", Description = "Producing GOR, [SCF/STB].")] double gor,
        [ExcelUDFParameter(UnicodeName = "Rs", Description = "Solution GOR at intake, [SCF/STB].")] double solutionGor,
        [ExcelUDFParameter(UnicodeName = "Bo", Description = "Oil FVF at intake, [bbl/STB].")] double oilFvf,
        [ExcelUDFParameter(UnicodeName = "Bw", Description = "Water FVF at intake, [bbl/STB].")] double waterFvf,
        [ExcelUDFParameter(UnicodeName = "Bg", Description = "Gas FVF at intake, [rcf/scf].")] double gasFvf)
    {
        // Replaces the chain of Qg.Free, Ql.Total and Void with one call, so the sheet needs no
        // intermediate cells. Arguments are passed by position, so their order must follow the
        // library signature.
        return Engineering.AL.ESP.Gas.VoidFractionFull(oilRate, waterRate, gor, solutionGor, oilFvf, gasFvf, waterFvf);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Gas.RhoMix", Description = "Calculates gas-liquid mixture density, [lb/ft3].")]
    public static double GasMixtureDensity(
        [ExcelUDFParameter(UnicodeName = "Rho_l", Description = "Liquid density, [lb/ft3].")] double liquidDensity,
        [ExcelUDFParameter(UnicodeName = "Rho_g", Description = "Gas density, [lb/ft3].")] double gasDensity,
        [ExcelUDFParameter(UnicodeName = "lambda_g", Description = "Gas void fraction, [fraction].")] double voidFraction)
    {
        // lambda_g is a fraction, so a 25 % void is passed as 0.25. It normally comes from Void,
        // Void.Full or Void.PostSep.
        return Engineering.AL.ESP.Gas.MixtureDensity(liquidDensity, gasDensity, voidFraction);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Gas.Turpin.Factor", Description = "Calculates Turpin gas handling factor, [dimensionless].")]
    public static double GasTurpinFactor(
        [ExcelUDFParameter(UnicodeName = "P_intake", Description = "Pump intake pressure, [psi].")] double intakePressure,
        [ExcelUDFParameter(UnicodeName = "Pb", Description = "Bubble point pressure, [psi].")] double bubblePointPressure)
    {
        // Both pressures are in psi and are passed on as given. This wrapper does not compare
        // intake pressure with bubble point.
        return Engineering.AL.ESP.Gas.TurpinFactor(intakePressure, bubblePointPressure);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Gas.Dunbar.Factor", Description = "Calculates Dunbar gas correction factor, [dimensionless].")]
    public static double GasDunbarFactor(
        [ExcelUDFParameter(UnicodeName = "lambda_g", Description = "Gas void fraction at intake, [fraction].")] double voidFraction)
    {
        // Takes only the void fraction, so any pressure effect must already be in that value.
        return Engineering.AL.ESP.Gas.DunbarFactor(voidFraction);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Gas.Sep.Eff", Description = "Estimates rotary gas separator efficiency, [fraction].")]
    public static double GasSeparatorEfficiency(
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid rate, [bbl/d].")] double liquidRate,
        [ExcelUDFParameter(UnicodeName = "lambda_g", Description = "Inlet gas void fraction, [fraction].")] double voidFraction,
        [ExcelUDFParameter(UnicodeName = "separator_type", Description = "Type: 'standard', 'advanced', or 'tandem'.")] string separatorType)
    {
        // separatorType is free text passed on unchanged. The three names in its description are
        // the documented values, and how other strings are treated is not decided here.
        return Engineering.AL.ESP.Gas.SeparatorEfficiency(liquidRate, voidFraction, separatorType);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Gas.Void.PostSep", Description = "Calculates void fraction after gas separator, [fraction].")]
    public static double GasVoidAfterSeparator(
        [ExcelUDFParameter(UnicodeName = "lambda_g_in", Description = "Inlet void fraction, [fraction].")] double inletVoidFraction,
        [ExcelUDFParameter(UnicodeName = "efficiency", Description = "Separator efficiency, [fraction].")] double separatorEfficiency)
    {
        // Use the efficiency from Sep.Eff with the same inlet lambda_g that fed it, so both
        // describe one separator at one operating point.
        return Engineering.AL.ESP.Gas.VoidFractionAfterSeparator(inletVoidFraction, separatorEfficiency);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Gas.Recommendation", Description = "Returns gas handling recommendation based on void fraction.")]
    public static string GasRecommendation(
        [ExcelUDFParameter(UnicodeName = "lambda_g", Description = "Gas void fraction, [fraction].")] double voidFraction)
    {
        // The text depends only on the fraction passed in. For a layout that includes a separator,
        // pass the fraction from Void.PostSep rather than the inlet value.
        return Engineering.AL.ESP.Gas.GasHandlingRecommendation(voidFraction);
    }
}
