/*
 * Exercises the interpolation helpers on small arrays whose answers can be checked by hand: linear
 * and natural cubic splines with their integrals and slopes, and curve crossings, either one
 * chosen occurrence or the full list. It also covers a derivative of tabulated data that can skip
 * close points, step and nearest-knot lookup, the exponential integral and the unit converter.
 * Every refused input asserted here surfaces as ArgumentException.
 */
using Mimebex.PO.Module.Udf.Category.Utilities;

namespace Mimebex.Tests.UdfUtilities;

public class UdfUtilitiesTests
{
    [Fact]
    public void LinearSpline_InterpAndIntegralBetweenBounds()
    {
        double[] x = [0, 2, 4], y = [0, 4, 2];
        // Segment 2..4 runs 4 -> 2, so t = 3 gives 3.
        Assert.Equal(3, LinearSplineFunctions.LinearInterp(x, y, 3), 12);
        // ∫1..2 2x dx = 3, ∫2..3 (6 - x) dx = 3.5; swapped bounds flip the sign.
        Assert.Equal(6.5, LinearSplineFunctions.LinearIntegT1T2(x, y, 1, 3), 12);
        Assert.Equal(-6.5, LinearSplineFunctions.LinearIntegT1T2(x, y, 3, 1), 12);
        // Repeated x values are refused instead of forming a zero-width segment.
        Assert.Throws<ArgumentException>(() => LinearSplineFunctions.LinearInterp([0, 0, 1], [1, 2, 3], 0.5));
    }

    [Fact]
    public void CubicSpline_OnStraightData_IsTheLine()
    {
        double[] x = [0, 1, 2, 3], y = [1, 3, 5, 7];
        // Collinear knots give a natural spline with no curvature, so it reproduces y = 1 + 2x: 4
        // at 1.5 and slope 2 anywhere.
        Assert.Equal(4, CubicSplineFunctions.CubicInterp(x, y, 1.5), 10);
        Assert.Equal(2, CubicSplineFunctions.CubicDiff(x, y, 0.5), 10);
        // ∫0..2 (1 + 2x) dx = 6.
        Assert.Equal(6, CubicSplineFunctions.CubicInteg(x, y, 2), 10);
    }

    [Fact]
    public void LinearIntersect_PicksOccurrenceAndSpillsAll()
    {
        // y = 2 against a zigzag 0,4,0,4: gaps 2,-2,2,-2 cross at 0.5, 1.5, 2.5.
        double[] x1 = [0, 4], y1 = [2, 2], x2 = [0, 1, 2, 3], y2 = [0, 4, 0, 4];
        Assert.Equal(new[] { 0.5, 1.5, 2.5 }, LinearSplineFunctions.LinearIntersectAll(x1, y1, x2, y2));
        Assert.Equal(0.5, LinearSplineFunctions.LinearIntersect(x1, y1, x2, y2));
        Assert.Equal(1.5, LinearSplineFunctions.LinearIntersect(x1, y1, x2, y2, -2));
        // Asking for crossing 4 of 3 throws, and the message gives the actual count.
        var tooMany = Assert.Throws<ArgumentException>(() => LinearSplineFunctions.LinearIntersect(x1, y1, x2, y2, 4));
        Assert.Contains("cross 3 times", tooMany.Message);
        Assert.Throws<ArgumentException>(() => LinearSplineFunctions.LinearIntersect(x1, y1, x2, y2, 1.5));
        // Ranges 0..4 and 5..6 share nothing.
        Assert.Throws<ArgumentException>(() => LinearSplineFunctions.LinearIntersectAll(x1, y1, [5, 6], [0, 1]));
    }

    [Fact]
    public void CubicIntersect_FindsCrossingOfParabolaLikeCurveAndLevel()
    {
        // Natural spline through (-1,1),(0,0),(1,1): on [0,1] S = 0.5(1-x)^3 - 0.5(1-x) + x.
        // S = 0.5 at x = 0.6527036 (root of 0.5u^3 - 1.5u + 0.5 = 0 with u = 1 - x).
        double[] x1 = [-1, 0, 1], y1 = [1, 0, 1], x2 = [-1, 1], y2 = [0.5, 0.5];
        // The spline and the level are both symmetric about x = 0, so the crossings are
        // ±0.6527036; rounding to seven places lets the sequence comparison be exact.
        Assert.Equal(new[] { -0.6527036, 0.6527036 }, CubicSplineFunctions.CubicIntersectAll(x1, y1, x2, y2).Select(v => Math.Round(v, 7)));
    }

    [Fact]
    public void DataDiff_WeightsNearerSideAndGoesOneSided()
    {
        double[] x = [0, 1, 3], y = [0, 3, 15];
        // a = 1, b = 2, side slopes 3 and 6: (3·2 + 6·1)/3 = 4.
        Assert.Equal(4, DataAnalysisFunctions.MathDataDiff(x, y, 1, 0), 12);
        // l = 1.5 leaves only x = 3: (15 - 3)/2 = 6.
        Assert.Equal(6, DataAnalysisFunctions.MathDataDiff(x, y, 1, 1.5), 12);
        // An l of 5 drops both neighbours of x = 1, and a negative l is refused.
        Assert.Throws<ArgumentException>(() => DataAnalysisFunctions.MathDataDiff(x, y, 1, 5));
        Assert.Throws<ArgumentException>(() => DataAnalysisFunctions.MathDataDiff(x, y, 1, -1));
    }

    [Fact]
    public void StepAndProximal_HoldAndNearestKnot()
    {
        double[] x = [0, 10], y = [1, 2];
        // Step holds the left knot's value until the next knot, so 9 still reads 1. Proximal takes
        // the nearer knot, and 6 lies nearer 10. Below the first knot, step throws.
        Assert.Equal(1, StepInterpolateFunctions.StepInterp(x, y, 9));
        Assert.Equal(2, ProximalInterpolateFunctions.ProximalInterp(x, y, 6));
        Assert.Throws<ArgumentException>(() => StepInterpolateFunctions.StepInterp(x, y, -1));
    }

    [Fact]
    public void EiAndUnitConverter()
    {
        // Ei(1) = 1.8951178163559368 (Abramowitz & Stegun 5.1).
        Assert.Equal(1.8951178163559368, ExpIntegralFunctions.MathEi(1), 12);
        Assert.Equal(0.3048, ConversionFunctions.PoUnitConverter(1, "ft", "m"), 12);
    }
}
