/*
 * Exposes proximal interpolation as a worksheet function. It checks the pairs, builds a
 * NearestInterpolation from them on each call and returns its value at t, keeping no state between
 * calls.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Numerics.Interpolation;
using Mimebex.XllExpress.Aspects;

namespace Mimebex.PO.Module.Udf.Category.Utilities;

public static class ProximalInterpolateFunctions
{
    [ExcelUDF(
        UnicodeName = UtilityFunctionNames.ProximalInterp,
        Description = "Calculates interpolated value using proximal interpolation.")]
    public static double ProximalInterp(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "The x coordinate values.")]
        double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "The y coordinate values.")]
        double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Point t to interpolate at.")]
        double t)
    {
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        // At least one point is required, since a nearest-value lookup needs a single point to
        // pick from but no segment.
        ValidationHelper.ValidateMinimumCount(xValues, 1, "x_values");
        ValidationHelper.ValidateDistinct(xValues, "x_values");

        NearestInterpolation nearestInterpolation = NearestInterpolation.Create(xValues, yValues);
        return nearestInterpolation.Interpolate(t);
    }
}
