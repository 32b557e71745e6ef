/*
 * Exposes linear spline evaluation to Excel as worksheet functions for the value, the slope, the
 * integral from the start, the integral between two bounds, and the crossings of two curves. Each
 * call validates the paired x and y arrays, builds a fresh LinearSpline from them and queries it
 * once, so nothing is cached or shared between calls. The two intersection functions validate both
 * pairs through Splines, then pass each spline's Interpolate method and both x arrays to
 * CurveCrossing.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Numerics.Interpolation;
using Mimebex.XllExpress.Aspects;

namespace Mimebex.PO.Module.Udf.Category.Utilities;

public static class LinearSplineFunctions
{
    [ExcelUDF(
        UnicodeName = UtilityFunctionNames.LinearInterp,
        Description = "Calculates interpolated value using linear spline interpolation. Outside the x range it extends the first or last segment.")]
    public static double LinearInterp(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "The x coordinate values.")]
        double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "The y coordinate values.")]
        double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Point t to interpolate at.")]
        double t)
    {
        // Every function here runs its checks before Create, so the spline is only built once the
        // count and distinctness checks have run. The same two calls open LinearDiff, LinearInteg
        // and LinearIntegT1T2.
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        ValidationHelper.ValidateDistinct(xValues, "x_values");

        LinearSpline spline = LinearSpline.Create(xValues, yValues);
        return spline.Interpolate(t);
    }

    /// <summary>
    /// A linear spline is a straight line on each segment, so its derivative is that segment's
    /// slope. With knots (0,0) and (2,4), any t inside the segment gives 4 / 2 = 2.
    /// </summary>
    [ExcelUDF(
        UnicodeName = UtilityFunctionNames.LinearDiff,
        Description = "Calculates first derivative using linear spline interpolation.")]
    public static double LinearDiff(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "The x coordinate values.")]
        double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "The y coordinate values.")]
        double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Point t to calculate derivative at.")]
        double t)
    {
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        ValidationHelper.ValidateDistinct(xValues, "x_values");

        LinearSpline spline = LinearSpline.Create(xValues, yValues);
        return spline.Differentiate(t);
    }

    /// <summary>
    /// Integrate is measured from the first x value, as the t parameter text states, so t equal to
    /// that value encloses no area.
    /// </summary>
    [ExcelUDF(
        UnicodeName = UtilityFunctionNames.LinearInteg,
        Description = "Calculates definite integral using linear spline interpolation from the start up to point t.")]
    public static double LinearInteg(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "The x coordinate values.")]
        double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "The y coordinate values.")]
        double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Right bound of the integration interval, which begins at the first x value.")]
        double t)
    {
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        ValidationHelper.ValidateDistinct(xValues, "x_values");

        LinearSpline spline = LinearSpline.Create(xValues, yValues);
        return spline.Integrate(t);
    }

    [ExcelUDF(
        UnicodeName = UtilityFunctionNames.LinearIntegT1T2,
        Description = "Calculates definite integral using linear spline interpolation from point t1 to point t2.")]
    public static double LinearIntegT1T2(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "The x coordinate values.")]
        double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "The y coordinate values.")]
        double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t1", Description = "Left bound of the integration interval.")]
        double t1,
        [ExcelUDFParameter(UnicodeName = "t2", Description = "Right bound of the integration interval.")]
        double t2)
    {
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        ValidationHelper.ValidateDistinct(xValues, "x_values");

        LinearSpline spline = LinearSpline.Create(xValues, yValues);
        // Both integrals start from the same first x value, so that shared part cancels and only
        // the area between t1 and t2 remains. With knots (0,0),(1,1),(2,2) the spline is y = x, so
        // Integrate(2) = 2 and Integrate(1) = 0.5, and t1 = 1, t2 = 2 gives 1.5. Swapping t1 and
        // t2 flips the sign.
        return spline.Integrate(t2) - spline.Integrate(t1);
    }

    /// <summary>
    /// Finds one crossing of the two splines. The two x arrays are never compared with each other,
    /// because each spline is built from its own pair and CurveCrossing receives both arrays.
    /// </summary>
    [ExcelUDF(
        UnicodeName = UtilityFunctionNames.LinearIntersect,
        Description = "Calculates x value of intersection point between two linear splines. When they cross more than once, occurrence picks which crossing (1 or omitted: the first, -1: the last).")]
    public static double LinearIntersect(
        [ExcelUDFParameter(UnicodeName = "x_values_1", Description = "The x coordinate values for the first set of points.")]
        double[] xValues1,
        [ExcelUDFParameter(UnicodeName = "y_values_1", Description = "The y coordinate values for the first set of points.")]
        double[] yValues1,
        [ExcelUDFParameter(UnicodeName = "x_values_2", Description = "The x coordinate values for the second set of points.")]
        double[] xValues2,
        [ExcelUDFParameter(UnicodeName = "y_values_2", Description = "The y coordinate values for the second set of points.")]
        double[] yValues2,
        [ExcelUDFParameter(UnicodeName = "occurrence", Description = "Optional. Which crossing, in x order: 1 or omitted for the first, 2 for the second, -1 for the last.")]
        double occurrence = 0)
    {
        (LinearSpline spline1, LinearSpline spline2) = Splines(xValues1, yValues1, xValues2, yValues2);
        // The default 0 is how an omitted occurrence arrives, and the function description treats
        // that as the first crossing. With linear set, a sign change is pinned by straight-line interpolation.
        return CurveCrossing.Find(spline1.Interpolate, spline2.Interpolate, xValues1, xValues2, linear: true, occurrence);
    }

    /// <summary>
    /// Uses the same Splines helper and the same linear flag as LinearIntersect, so both functions
    /// judge crossings on identical curves.
    /// </summary>
    [ExcelUDF(
        UnicodeName = UtilityFunctionNames.LinearIntersectAll,
        Description = "Calculates the x values of every intersection point between two linear splines, in x order, as a column.")]
    public static double[] LinearIntersectAll(
        [ExcelUDFParameter(UnicodeName = "x_values_1", Description = "The x coordinate values for the first set of points.")]
        double[] xValues1,
        [ExcelUDFParameter(UnicodeName = "y_values_1", Description = "The y coordinate values for the first set of points.")]
        double[] yValues1,
        [ExcelUDFParameter(UnicodeName = "x_values_2", Description = "The x coordinate values for the second set of points.")]
        double[] xValues2,
        [ExcelUDFParameter(UnicodeName = "y_values_2", Description = "The y coordinate values for the second set of points.")]
        double[] yValues2)
    {
        (LinearSpline spline1, LinearSpline spline2) = Splines(xValues1, yValues1, xValues2, yValues2);
        // The array from CurveCrossing.All is returned unchanged, so its order and length are
        // whatever All produces.
        return CurveCrossing.All(spline1.Interpolate, spline2.Interpolate, xValues1, xValues2, linear: true);
    }

    /// <summary>
    /// Validates both point sets before creating either spline, so no spline exists until all four
    /// checks have run. Each check gets its own argument's worksheet name, x_values_1 or
    /// x_values_2, so that the two pairs can be told apart.
    /// </summary>
    private static (LinearSpline, LinearSpline) Splines(
        double[] xValues1, double[] yValues1, double[] xValues2, double[] yValues2)
    {
        ValidationHelper.ValidateListCountsMatch(xValues1, yValues1);
        ValidationHelper.ValidateDistinct(xValues1, "x_values_1");
        ValidationHelper.ValidateListCountsMatch(xValues2, yValues2);
        ValidationHelper.ValidateDistinct(xValues2, "x_values_2");

        return (LinearSpline.Create(xValues1, yValues1), LinearSpline.Create(xValues2, yValues2));
    }
}
