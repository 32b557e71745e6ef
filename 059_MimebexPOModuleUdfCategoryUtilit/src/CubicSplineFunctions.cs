/*
 * Exposes natural cubic spline interpolation, derivative, integrals and curve crossings as Excel
 * functions. Every function first checks that each x list matches its y list in count and has
 * distinct values. It then builds a spline from the points on each call and evaluates it. The two
 * intersection functions build both splines through Splines and pass their Interpolate methods and
 * both x lists to CurveCrossing with linear set to false. That makes the crossing search also read
 * the gap at its turning points inside each piece, so two crossings close together between samples
 * are still found.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Numerics.Interpolation;
using Mimebex.XllExpress.Aspects;
using System.Linq;

namespace Mimebex.PO.Module.Udf.Category.Utilities;

public static class CubicSplineFunctions {
    [ExcelUDF(UnicodeName = "PO.Spline.Cubic.Interp", Description = "Calculates interpolated value using natural cubic spline interpolation.")]
    public static double CubicInterp(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "The x coordinate values.")] double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "The y coordinate values.")] double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Point t to interpolate at.")] double t) {
        // Both checks run before CubicSpline.Create, so bad input is reported against x_values
        // before any spline is built.
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        ValidationHelper.ValidateDistinct(xValues, "x_values");
        return CubicSpline.Create(xValues, yValues).Interpolate(t);
    }

    [ExcelUDF(UnicodeName = "PO.Spline.Cubic.Diff", Description = "Calculates first derivative using natural cubic spline interpolation.")]
    public static double CubicDiff(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "The x coordinate values.")] double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "The y coordinate values.")] double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Point t to calculate derivative at.")] double t) {
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        ValidationHelper.ValidateDistinct(xValues, "x_values");
        // The spline is built the same way as for interpolation, so this is the slope of the very
        // curve PO.Spline.Cubic.Interp evaluates.
        return CubicSpline.Create(xValues, yValues).Differentiate(t);
    }

    [ExcelUDF(UnicodeName = "PO.Spline.Cubic.Integ", Description = "Calculates definite integral using natural cubic spline interpolation from the start up to point t.")]
    public static double CubicInteg(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "The x coordinate values.")] double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "The y coordinate values.")] double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Right bound of the integration interval, which begins at the first x value.")] double t) {
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        ValidationHelper.ValidateDistinct(xValues, "x_values");
        // The lower bound is fixed at the first x value, so only the right bound t is given.
        return CubicSpline.Create(xValues, yValues).Integrate(t);
    }

    [ExcelUDF(UnicodeName = "PO.Spline.Cubic.IntegT1T2", Description = "Calculates definite integral using natural cubic spline interpolation from point t1 to point t2.")]
    public static double CubicIntegT1T2(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "The x coordinate values.")] double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "The y coordinate values.")] double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t1", Description = "Left bound of the integration interval.")] double t1,
        [ExcelUDFParameter(UnicodeName = "t2", Description = "Right bound of the integration interval.")] double t2) {
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        ValidationHelper.ValidateDistinct(xValues, "x_values");
        // A single spline serves both bounds, so both integrals come from the same fit and the
        // shared part from the start cancels exactly in the subtraction.
        var spline = CubicSpline.Create(xValues, yValues);
        // The interval integral is the difference of two integrals from the start. For example,
        // with t1 = 2 and t2 = 5 the result is Integrate(5) − Integrate(2). Swapping the bounds
        // flips the sign, so a curve lying above zero gives a negative result when t1 > t2.
        return spline.Integrate(t2) - spline.Integrate(t1);
    }

    [ExcelUDF(UnicodeName = "PO.Spline.Cubic.Intersect", Description = "Calculates x value of intersection point between two cubic splines. When they cross more than once, occurrence picks which crossing (1 or omitted: the first, -1: the last).")]
    public static double CubicIntersect(
        [ExcelUDFParameter(UnicodeName = "x_values_1", Description = "The x coordinate values for the first set of points.")] double[] xValues1,
        [ExcelUDFParameter(UnicodeName = "y_values_1", Description = "The y coordinate values for the first set of points.")] double[] yValues1,
        [ExcelUDFParameter(UnicodeName = "x_values_2", Description = "The x coordinate values for the second set of points.")] double[] xValues2,
        [ExcelUDFParameter(UnicodeName = "y_values_2", Description = "The y coordinate values for the second set of points.")] double[] yValues2,
        [ExcelUDFParameter(UnicodeName = "occurrence", Description = "Optional. Which crossing, in x order: 1 or omitted for the first, 2 for the second, -1 for the last.")] double occurrence = 0) {
        // CurveCrossing.Find handles occurrence. Omitted (0) or 1 means the first crossing and -1
        // the last. A fraction is rejected, and a number beyond the crossing count is an error
        // that states how many crossings there are.
        var (spline1, spline2) = Splines(xValues1, yValues1, xValues2, yValues2);
        return CurveCrossing.Find(spline1.Interpolate, spline2.Interpolate, xValues1, xValues2, false, occurrence);
    }

    [ExcelUDF(UnicodeName = "PO.Spline.Cubic.Intersect.All", Description = "Calculates the x values of every intersection point between two cubic splines, in x order, as a column.")]
    public static double[] CubicIntersectAll(
        [ExcelUDFParameter(UnicodeName = "x_values_1", Description = "The x coordinate values for the first set of points.")] double[] xValues1,
        [ExcelUDFParameter(UnicodeName = "y_values_1", Description = "The y coordinate values for the first set of points.")] double[] yValues1,
        [ExcelUDFParameter(UnicodeName = "x_values_2", Description = "The x coordinate values for the second set of points.")] double[] xValues2,
        [ExcelUDFParameter(UnicodeName = "y_values_2", Description = "The y coordinate values for the second set of points.")] double[] yValues2) {
        var (spline1, spline2) = Splines(xValues1, yValues1, xValues2, yValues2);
        // Returns every crossing in the shared x range, in x order. If the curves do not cross
        // there, an error is raised instead of an empty column.
        return CurveCrossing.All(spline1.Interpolate, spline2.Interpolate, xValues1, xValues2, false);
    }

    // Builds both splines, validating each set of points first.
    private static (CubicSpline Spline1, CubicSpline Spline2) Splines(double[] xValues1, double[] yValues1, double[] xValues2, double[] yValues2) {
        // Each set is checked under its own name, x_values_1 or x_values_2, so an error points to
        // the set at fault. Both sets are checked before either spline is built.
        ValidationHelper.ValidateListCountsMatch(xValues1, yValues1);
        ValidationHelper.ValidateDistinct(xValues1, "x_values_1");
        ValidationHelper.ValidateListCountsMatch(xValues2, yValues2);
        ValidationHelper.ValidateDistinct(xValues2, "x_values_2");
        return (CubicSpline.Create(xValues1, yValues1), CubicSpline.Create(xValues2, yValues2));
    }
}
