/*
 * Exposes step interpolation as a worksheet function. After the pair checks it rejects any t below
 * the smallest x, then builds a StepInterpolation on each call and returns its value at t.
 */
using System.Linq;
using Mimebex.Excel.Functions.Core;
using Mimebex.Numerics.Interpolation;
using Mimebex.XllExpress.Aspects;

namespace Mimebex.PO.Module.Udf.Category.Utilities;

public static class StepInterpolateFunctions
{
    [ExcelUDF(
        UnicodeName = UtilityFunctionNames.StepInterp,
        Description = "Calculates interpolated value using step interpolation.")]
    public static double StepInterp(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "The x coordinate values.")]
        double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "The y coordinate values.")]
        double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Point t to interpolate at.")]
        double t)
    {
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        ValidationHelper.ValidateMinimumCount(xValues, 1, "x_values");
        ValidationHelper.ValidateDistinct(xValues, "x_values");

        // Min is used instead of xValues[0], so the lower bound holds for unsorted input. The
        // comparison is strict, so t equal to the smallest x passes. With x = {3, 1, 5}, t = 0.5
        // throws and t = 1 does not.
        double firstX = xValues.Min();
        if (t < firstX)
        {
            throw new System.ArgumentException(
                $"t ({ValidationHelper.Format(t)}) is before the first x value ({ValidationHelper.Format(firstX)}). " +
                "Step interpolation holds the value of the knot at or before t, and there is none.");
        }

        StepInterpolation stepInterpolation = StepInterpolation.Create(xValues, yValues);
        return stepInterpolation.Interpolate(t);
    }
}
