/*
 * Exposes the Havlena-Odeh form of the oil material balance as spreadsheet functions, each
 * forwarding to HavlenaOdeh with no state kept between calls. F and Et come from the withdrawal
 * and expansion functions. The single-point and regression estimators give N, and EstimateNAndM
 * also gives the gas cap ratio. Once N is known, InferWaterInflux and NormalizedResidual test it
 * against the same F, Et and We.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.MBE.OilMBE;

namespace Mimebex.PO.Module.Udf.Category.MBE.OilMBE;

public static class OilMbeFunctions
{
    /// <summary>
    /// By the stated formula, F = 105,000 bbl and Et = 0.105 bbl/STB give N = 1,000,000 STB.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Oil.OOIP", Description = "Estimates OOIP from F vs Et (no water influx), [STB]. N = F / Et.")]
    [Memoized]
    public static double EstimateOOIP(
        [ExcelUDFParameter(UnicodeName = "F", Description = "Underground withdrawal, [bbl].")] double F,
        [ExcelUDFParameter(UnicodeName = "Et", Description = "Total expansion term, [bbl/STB].")] double Et)
        => HavlenaOdeh.EstimateOOIP(F, Et);

    /// <summary>
    /// F and Et are paired by position, one row per pressure step. Because the fit passes through
    /// the origin, it has no intercept.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Oil.OOIP.Reg", Description = "Estimates OOIP using regression on F vs Et data, [STB]. Least-squares through origin.")]
    [Memoized]
    public static double EstimateOOIPRegression(
        [ExcelUDFParameter(UnicodeName = "F", Description = "Underground withdrawals array, [bbl].")] double[] F,
        [ExcelUDFParameter(UnicodeName = "Et", Description = "Total expansion terms array, [bbl/STB].")] double[] Et)
        => HavlenaOdeh.EstimateOOIPRegression(F, Et);

    /// <summary>
    /// F = 170,000, We = 65,000 and Et = 0.105 give 105,000 / 0.105 = 1,000,000 STB, and
    /// InferWaterInflux with that N gives back We = 65,000.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Oil.OOIP.We", Description = "Estimates OOIP with water influx, [STB]. N = (F - We) / Et.")]
    [Memoized]
    public static double EstimateOOIPWithWaterInflux(
        [ExcelUDFParameter(UnicodeName = "F", Description = "Underground withdrawal, [bbl].")] double F,
        [ExcelUDFParameter(UnicodeName = "Et", Description = "Total expansion term, [bbl/STB].")] double Et,
        [ExcelUDFParameter(UnicodeName = "We", Description = "Cumulative water influx, [bbl].")] double We)
        => HavlenaOdeh.EstimateOOIPWithWaterInflux(F, Et, We);

    /// <summary>
    /// F/Eo has no value where Eo is 0, as it is at initial pressure.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Oil.NandM", Description = "Estimates N and m from F/Eo vs Eg/Eo regression. Returns a column (N, m).")]
    [Memoized]
    public static double[] EstimateNAndM(
        [ExcelUDFParameter(UnicodeName = "F", Description = "Underground withdrawals array, [bbl].")] double[] F,
        [ExcelUDFParameter(UnicodeName = "Eo", Description = "Oil expansion terms array, [bbl/STB].")] double[] Eo,
        [ExcelUDFParameter(UnicodeName = "Eg", Description = "Gas expansion terms array, [bbl/STB].")] double[] Eg)
    {
        // The tuple is deconstructed so the cells come out in the order N, m that the description
        // states.
        var (n, m) = HavlenaOdeh.EstimateNAndM(F, Eo, Eg);
        return [n, m];
    }

    [ExcelUDF(UnicodeName = "PO.MBE.Oil.We", Description = "Infers water influx from material balance given known OOIP, [bbl]. We = F - N*Et.")]
    [Memoized]
    public static double InferWaterInflux(
        [ExcelUDFParameter(UnicodeName = "F", Description = "Underground withdrawal, [bbl].")] double F,
        [ExcelUDFParameter(UnicodeName = "N", Description = "Original oil in place, [STB].")] double N,
        [ExcelUDFParameter(UnicodeName = "Et", Description = "Total expansion term, [bbl/STB].")] double Et)
        => HavlenaOdeh.InferWaterInflux(F, N, Et);

    [ExcelUDF(UnicodeName = "PO.MBE.Oil.Residual", Description = "Calculates normalized MBE residual for quality check, [dimensionless]. Should be close to 0.")]
    [Memoized]
    public static double NormalizedResidual(
        [ExcelUDFParameter(UnicodeName = "F", Description = "Underground withdrawal, [bbl].")] double F,
        [ExcelUDFParameter(UnicodeName = "N", Description = "Original oil in place, [STB].")] double N,
        [ExcelUDFParameter(UnicodeName = "Et", Description = "Total expansion term, [bbl/STB].")] double Et,
        [ExcelUDFParameter(UnicodeName = "We", Description = "Cumulative water influx, [bbl].")] double We)
        => HavlenaOdeh.NormalizedResidual(F, N, Et, We);
}
