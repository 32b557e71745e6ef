/*
 * Exposes pump-curve lookups from Engineering.AL.ESP.Curve as worksheet functions. Each method
 * passes its arguments on unchanged, returns the library's answer and keeps no state. A curve
 * arrives as two parallel arrays: flow rates, plus a matching array of head, efficiency or power.
 * The three single-value interpolations share one optional extrapolate flag.
 * PO.ESP.Curve.CatalogueRange reports the end rates that, by its description, bound those
 * interpolations when extrapolation is off. The BEP functions and Range.Status read the same flow
 * and efficiency arrays.
 */
using System;
using System.Linq;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.ESP;

/// <summary>
/// Performance curve interpolation functions for ESP pumps.
/// </summary>
public static class CurveFunctions
{
    // Optional extrapolation guidance shared by the single value interpolation
    // functions only.
    private const string ExtrapolateDescription =
        "Optional. TRUE extends the curve along its end tangent past the first and last rate; FALSE refuses a rate outside the curve. Omitted: FALSE.";

    /// <summary>
    /// Same two-array shape as Efficiency and Power. The arrays are passed on as received, so their
    /// equal length, pairing by index and ascending order are not checked here.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.ESP.Curve.Head", Description = "Interpolates head from pump performance curve, [ft/stage].")]
    public static double CurveHead(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Flow rate, [bbl/d].")] double flowRate,
        [ExcelUDFParameter(UnicodeName = "curve_Q", Description = "Array of flow rates from curve, [bbl/d].")] double[] curveFlowRates,
        [ExcelUDFParameter(UnicodeName = "curve_Head", Description = "Array of head values, [ft/stage].")] double[] curveHeads,
        [ExcelUDFParameter(UnicodeName = "extrapolate", Description = ExtrapolateDescription)] bool extrapolate = false)
    {
        // extrapolate defaults to false, which matches the "Omitted: FALSE" text in
        // ExtrapolateDescription. If the default changes without that text, the parameter help
        // misstates what an omitted argument does.
        return Engineering.AL.ESP.Curve.InterpolateHead(flowRate, curveFlowRates, curveHeads, extrapolate);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Curve.Efficiency", Description = "Interpolates efficiency from pump performance curve, [fraction].")]
    public static double CurveEfficiency(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Flow rate, [bbl/d].")] double flowRate,
        [ExcelUDFParameter(UnicodeName = "curve_Q", Description = "Array of flow rates, [bbl/d].")] double[] curveFlowRates,
        [ExcelUDFParameter(UnicodeName = "curve_Eff", Description = "Array of efficiency values, [fraction].")] double[] curveEfficiencies,
        [ExcelUDFParameter(UnicodeName = "extrapolate", Description = ExtrapolateDescription)] bool extrapolate = false)
    {
        // The efficiency values are fractions, so 65 % is written as 0.65 in the curve_Eff range.
        return Engineering.AL.ESP.Curve.InterpolateEfficiency(flowRate, curveFlowRates, curveEfficiencies, extrapolate);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Curve.Power", Description = "Interpolates power per stage from pump curve, [hp/stage].")]
    public static double CurvePower(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Flow rate, [bbl/d].")] double flowRate,
        [ExcelUDFParameter(UnicodeName = "curve_Q", Description = "Array of flow rates, [bbl/d].")] double[] curveFlowRates,
        [ExcelUDFParameter(UnicodeName = "curve_HP", Description = "Array of power values, [hp/stage].")] double[] curvePowers,
        [ExcelUDFParameter(UnicodeName = "extrapolate", Description = ExtrapolateDescription)] bool extrapolate = false)
    {
        return Engineering.AL.ESP.Curve.InterpolatePower(flowRate, curveFlowRates, curvePowers, extrapolate);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Curve.BEP", Description = "Returns Best Efficiency Point flow rate from pump curve, [bbl/d].")]
    public static double CurveBep(
        [ExcelUDFParameter(UnicodeName = "curve_Q", Description = "Array of flow rates, [bbl/d].")] double[] curveFlowRates,
        [ExcelUDFParameter(UnicodeName = "curve_Eff", Description = "Array of efficiency values, [fraction].")] double[] curveEfficiencies)
    {
        // Returns the flow rate at the best point. PO.ESP.Curve.BEP.Eff takes the same two arrays
        // and returns the efficiency value, so both can point at the same worksheet ranges.
        return Engineering.AL.ESP.Curve.BestEfficiencyPoint(curveFlowRates, curveEfficiencies);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Curve.BEP.Eff", Description = "Returns maximum efficiency value from pump curve, [fraction].")]
    public static double CurveBestEfficiency(
        [ExcelUDFParameter(UnicodeName = "curve_Q", Description = "Array of flow rates, [bbl/d].")] double[] curveFlowRates,
        [ExcelUDFParameter(UnicodeName = "curve_Eff", Description = "Array of efficiency values, [fraction].")] double[] curveEfficiencies)
    {
        return Engineering.AL.ESP.Curve.BestEfficiency(curveFlowRates, curveEfficiencies);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Curve.InRange", Description = "Checks if operating point is within recommended range.")]
    public static bool CurveInRange(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Operating flow rate, [bbl/d].")] double flowRate,
        [ExcelUDFParameter(UnicodeName = "Q_min", Description = "Minimum recommended rate, [bbl/d].")] double minRate,
        [ExcelUDFParameter(UnicodeName = "Q_max", Description = "Maximum recommended rate, [bbl/d].")] double maxRate)
    {
        // Takes explicit limits rather than a curve. Whether a rate equal to Q_min or Q_max counts
        // as inside is not decided in this wrapper.
        return Engineering.AL.ESP.Curve.IsInRange(flowRate, minRate, maxRate);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Curve.Range.Status", Description = "Returns descriptive operating range status.")]
    public static string CurveRangeStatus(
        [ExcelUDFParameter(UnicodeName = "Q", Description = "Operating flow rate, [bbl/d].")] double flowRate,
        [ExcelUDFParameter(UnicodeName = "curve_Q", Description = "Array of flow rates, [bbl/d].")] double[] curveFlowRates,
        [ExcelUDFParameter(UnicodeName = "curve_Eff", Description = "Array of efficiency values, [fraction].")] double[] curveEfficiencies)
    {
        // Unlike InRange, this takes no limits, only the curve arrays, so any range behind the
        // returned status comes from the called library method.
        return Engineering.AL.ESP.Curve.RangeStatus(flowRate, curveFlowRates, curveEfficiencies);
    }

    [ExcelUDF(
        UnicodeName = "PO.ESP.Curve.CatalogueRange",
        Description = "Returns the first and last flow rate of the manufacturer curve, the range PO.ESP.Curve.Head, Efficiency and Power answer in without extrapolating; spills across a row (first, last), [bbl/d].",
        Spill = SpillOrientation.Horizontal)]
    public static double[] CurveCatalogueRange(
        [ExcelUDFParameter(UnicodeName = "curve_Q", Description = "Array of flow rates from the curve, ascending, [bbl/d].")] double[] curveFlowRates)
    {
        // Spill is Horizontal, so the result fills a row starting at the formula cell, first rate
        // then last. The description asks for ascending rates, but this wrapper does not check the
        // order.
        return Engineering.AL.ESP.Curve.CatalogueRange(curveFlowRates);
    }
}
