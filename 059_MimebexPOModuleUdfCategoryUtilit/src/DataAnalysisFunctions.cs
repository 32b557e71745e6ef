using Mimebex.Excel.Functions.Core;
using Mimebex.XllExpress.Aspects;
using System;

namespace Mimebex.PO.Module.Udf.Category.Utilities;

/// <summary>
/// Derivatives of data samples.
/// </summary>
public static class DataAnalysisFunctions {
    /// <summary>
    /// The derivative of the data samples at the sample point 't', with smoothing 'l'.
    /// </summary>
    /// <param name="xValues">The sample points, strictly increasing.</param>
    /// <param name="yValues">The sample values.</param>
    /// <param name="t">The sample point at which to calculate the derivative.</param>
    /// <param name="l">The smoothing distance, zero or more.</param>
    /// <returns>The derivative at 't'.</returns>
    [ExcelUDF(UnicodeName = "PO.Math.DataDiff", Description = "Calculates derivative for data samples at point t with smoothing.")]
    public static double MathDataDiff(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "Sample points (N), strictly increasing.")] double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "Sample values (N) of each segment starting at the corresponding sample point.")] double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "One of x_values: the sample point at which to calculate the derivative.")] double t,
        [ExcelUDFParameter(UnicodeName = "l", Description = "Smoothing, in the units of x_values: on each side of t the nearest sample at least l away is used. l=0 uses the adjacent samples. Where one side has none that far, the difference is one-sided; where neither has, it is an error.")] double l) {
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        // Two points are the minimum that gives every t a neighbour on at least one side.
        ValidationHelper.ValidateMinimumCount(xValues, 2, "x_values");
        // Differentiate finds the nearest sample at least l away by scanning outward by index,
        // which relies on this order.
        ValidationHelper.ValidateStrictlyIncreasing(xValues, "x_values");
        // t must equal one of x_values. Its index, not t, is what Differentiate takes.
        int index = ValidationHelper.IndexOfSamplePoint(xValues, t, "x_values");
        // Written as !(l >= 0) so that NaN is rejected too. l = 0 uses the adjacent samples.
        if (!(l >= 0)) {
            throw new ArgumentException($"l ({ValidationHelper.Format(l)}) must be zero or more.");
        }
        var analysis = new DataAnalysis(xValues, yValues);
        return analysis.Differentiate(index, l);
    }
}
