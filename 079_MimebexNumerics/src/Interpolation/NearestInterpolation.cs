using System;
using System.Linq;

namespace Mimebex.Numerics.Interpolation;

/// <summary>
/// Nearest point interpolation.
/// For each point, returns the value of the nearest point from the table.
/// </summary>
public sealed class NearestInterpolation : IInterpolation
{
    private readonly double[] _x;
    private readonly double[] _y;

    private NearestInterpolation(double[] x, double[] y)
    {
        _x = x;
        _y = y;
    }

    /// <summary>
    /// Creates an interpolator from x and y arrays.
    /// </summary>
    /// <param name="x">X coordinates (must be sorted ascending).</param>
    /// <param name="y">Y coordinates.</param>
    /// <exception cref="ArgumentException">If arrays have different lengths or are empty.</exception>
    public static NearestInterpolation Create(
        System.Collections.Generic.IEnumerable<double> x,
        System.Collections.Generic.IEnumerable<double> y)
    {
        var xArr = x.ToArray();
        var yArr = y.ToArray();

        if (xArr.Length != yArr.Length)
            throw new ArgumentException("x and y arrays must have the same length.");
        // A single point is allowed; every query then returns that point's y.
        if (xArr.Length < 1)
            throw new ArgumentException("At least one data point is required.");

        // Sort by x (should already be sorted, but to be safe)
        var sortedIndices = Enumerable.Range(0, xArr.Length).OrderBy(i => xArr[i]).ToArray();
        // Both arrays use one index order so each y stays with its x.
        return new NearestInterpolation(
            sortedIndices.Select(i => xArr[i]).ToArray(),
            sortedIndices.Select(i => yArr[i]).ToArray());
    }

    /// <summary>
    /// Returns the value of the nearest point by x coordinate.
    /// </summary>
    /// <param name="t">The x coordinate to interpolate.</param>
    /// <returns>Value of the point closest to the given x.</returns>
    public double Interpolate(double t)
    {
        // Linear scan over all points, one pass per query.
        int nearestIndex = 0;
        double minDist = Math.Abs(_x[0] - t);

        for (int i = 1; i < _x.Length; i++)
        {
            double dist = Math.Abs(_x[i] - t);
            // Strict less-than means a tie keeps the lower x: for x {0, 2} and t = 1 the value at
            // 0 is returned. A NaN t matches nothing and returns _y[0].
            if (dist < minDist)
            {
                minDist = dist;
                nearestIndex = i;
            }
        }

        return _y[nearestIndex];
    }

    /// <summary>
    /// Nearest interpolation is a piecewise-constant function, so its derivative is zero
    /// almost everywhere. This returns 0 rather than throwing so that the type satisfies
    /// <see cref="IInterpolation"/> and can be used wherever a generic interpolator is expected
    /// (e.g. inside <see cref="InterpolationTable1D"/>).
    /// </summary>
    public double Differentiate(double t) => 0.0;

    /// <summary>
    /// Always throws, so an InterpolationTable1D built with Nearest throws from Integrate too.
    /// </summary>
    public double Integrate(double t)
    {
        throw new NotSupportedException("Integration is not supported for nearest interpolation.");
    }
}
