using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.DCA.Fitting.Utils;

namespace Mimebex.PO.Module.Udf.Category.DCA.Utilities;

/// <summary>
/// Excel UDFs that evaluate decline curve fitting objective functions
/// (SSE, log-SSE, RMSE, R², and their weighted variants). Exposed as
/// PO.Stats.* functions.
/// </summary>
public static class FittingObjectiveFunctions
{


    [ExcelUDF(
    UnicodeName = "PO.Stats.SSE",
    Description = "Computes the sum of squared errors (SSE) between observed and predicted rate sequences. Returns a scalar value.")]
    public static double ComputeSse(
    [ExcelUDFParameter(UnicodeName = "observed", Description = "Observed rates (range or array).")] double[] observed,
    [ExcelUDFParameter(UnicodeName = "predicted", Description = "Predicted rates (range or array).")] double[] predicted)
    {
        return ObjectiveFunctions.ComputeSse(observed, predicted);
    }

    [ExcelUDF(
    UnicodeName = "PO.Stats.LogSSE",
    Description = "Computes the sum of squared errors (SSE) in log-space between observed and predicted rate sequences. Small positive epsilon added before taking logs to avoid log(0).")]
    public static double ComputeLogSse(
    [ExcelUDFParameter(UnicodeName = "observed", Description = "Observed rates (range or array).")] double[] observed,
    [ExcelUDFParameter(UnicodeName = "predicted", Description = "Predicted rates (range or array).")] double[] predicted)
    {
        return ObjectiveFunctions.ComputeLogSse(observed, predicted);
    }

    [ExcelUDF(
    UnicodeName = "PO.Stats.WSSE",
    Description = "Computes the weighted SSE between observed and predicted sequences.")]
    public static double ComputeWeightedSse(
    [ExcelUDFParameter(UnicodeName = "observed", Description = "Observed rates (range or array).")] double[] observed,
    [ExcelUDFParameter(UnicodeName = "predicted", Description = "Predicted rates (range or array).")] double[] predicted,
    [ExcelUDFParameter(UnicodeName = "weights", Description = "Per-sample weights (range or array), same length as inputs.")] double[] weights)
    {
        return ObjectiveFunctions.ComputeSse(observed, predicted, weights);
    }

    [ExcelUDF(
    UnicodeName = "PO.Stats.WLogSSE",
    Description = "Computes the weighted log-space SSE between observed and predicted sequences. Small positive epsilon added before taking logs to avoid log(0).")]
    public static double ComputeWeightedLogSse(
    [ExcelUDFParameter(UnicodeName = "observed", Description = "Observed rates (range or array).")] double[] observed,
    [ExcelUDFParameter(UnicodeName = "predicted", Description = "Predicted rates (range or array).")] double[] predicted,
    [ExcelUDFParameter(UnicodeName = "weights", Description = "Per-sample weights (range or array), same length as inputs.")] double[] weights)
    {
        return ObjectiveFunctions.ComputeLogSse(observed, predicted, weights);
    }

    [ExcelUDF(
    UnicodeName = "PO.Stats.RMSE",
    Description = "Computes the root mean squared error (RMSE) between observed and predicted sequences. RMSE = sqrt(SSE/n).")]
    public static double ComputeRmse(
    [ExcelUDFParameter(UnicodeName = "observed", Description = "Observed rates (range or array).")] double[] observed,
    [ExcelUDFParameter(UnicodeName = "predicted", Description = "Predicted rates (range or array).")] double[] predicted)
    {
        return ObjectiveFunctions.ComputeRmse(observed, predicted);
    }

    [ExcelUDF(
    UnicodeName = "PO.Stats.R2",
    Description = "Computes the coefficient of determination (R²) between observed and predicted sequences. R² = 1 - SSE/TSS. Returns 1.0 for perfect fit.")]
    public static double ComputeRSquared(
    [ExcelUDFParameter(UnicodeName = "observed", Description = "Observed rates (range or array).")] double[] observed,
    [ExcelUDFParameter(UnicodeName = "predicted", Description = "Predicted rates (range or array).")] double[] predicted)
    {
        return ObjectiveFunctions.ComputeRSquared(observed, predicted);
    }

}
