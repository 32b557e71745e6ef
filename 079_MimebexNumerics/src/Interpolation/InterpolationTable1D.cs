/*
 * Wraps a one-dimensional data table and applies an out-of-range policy around an interpolator
 * chosen by method. Create copies the samples into arrays, checks their lengths, sorts the pairs
 * by x and builds the interpolator on the sorted data; the sorted arrays are kept for range checks
 * and constant extrapolation. Interpolate and Differentiate test the query against the table's
 * ends before delegating, while Integrate delegates directly.
 */
using System;
using System.Linq;

namespace Mimebex.Numerics.Interpolation;

public sealed class InterpolationTable1D : IInterpolation
{
    private readonly double[] _x;
    private readonly double[] _y;
    private readonly IInterpolation _interpolator;
    private readonly ExtrapolationMode _extrapolation;

    public double XMin => _x[0];

    public double XMax => _x[^1];

    public int PointCount => _x.Length;

    public InterpolationMethod Method { get; }

    public ExtrapolationMode Extrapolation => _extrapolation;

    private InterpolationTable1D(
        double[] x,
        double[] y,
        IInterpolation interpolator,
        InterpolationMethod method,
        ExtrapolationMode extrapolation)
    {
        _x = x;
        _y = y;
        _interpolator = interpolator;
        Method = method;
        _extrapolation = extrapolation;
    }

    public static InterpolationTable1D Create(
        System.Collections.Generic.IEnumerable<double> x,
        System.Collections.Generic.IEnumerable<double> y,
        InterpolationMethod method = InterpolationMethod.Linear,
        ExtrapolationMode extrapolation = ExtrapolationMode.Linear)
    {
        var xArr = x.ToArray();
        var yArr = y.ToArray();

        if (xArr.Length != yArr.Length)
            throw new ArgumentException("x and y arrays must have the same length.");
        if (xArr.Length < 2)
            throw new ArgumentException("At least two data points are required.");

        // OrderBy is a stable sort, so pairs with equal x keep their input order; the y values are
        // reordered with the same index permutation so each stays paired with its x.
        var sortedIndices = Enumerable.Range(0, xArr.Length)
            .OrderBy(i => xArr[i])
            .ToArray();

        var xSorted = sortedIndices.Select(i => xArr[i]).ToArray();
        var ySorted = sortedIndices.Select(i => yArr[i]).ToArray();

        var interpolator = CreateInterpolator(method, xSorted, ySorted);

        return new InterpolationTable1D(xSorted, ySorted, interpolator, method, extrapolation);
    }

    public double Interpolate(double t)
    {
        // Only values strictly outside the table take the extrapolation path; the endpoints
        // themselves go to the interpolator. Under Constant, any t below x[0] returns the first
        // sample's y, for example 5 when y[0] = 5.
        if (t < _x[0])
            return _extrapolation switch
            {
                ExtrapolationMode.Constant => _y[0],
                ExtrapolationMode.Throw => throw new ArgumentOutOfRangeException(nameof(t), t, $"Value is below table minimum {_x[0]}"),
                ExtrapolationMode.NaN => double.NaN,
                _ => _interpolator.Interpolate(t) // Linear: evaluate interpolator, which extends boundary segment.
            };
        if (t > _x[^1])
            return _extrapolation switch
            {
                ExtrapolationMode.Constant => _y[^1],
                ExtrapolationMode.Throw => throw new ArgumentOutOfRangeException(nameof(t), t, $"Value is above table maximum {_x[^1]}"),
                ExtrapolationMode.NaN => double.NaN,
                _ => _interpolator.Interpolate(t)
            };

        return _interpolator.Interpolate(t);
    }

    public double Differentiate(double t)
    {
        // Under Constant the function is flat outside the table, so its slope there is 0.0,
        // matching what Interpolate returns.
        if (t < _x[0] || t > _x[^1])
        {
            return _extrapolation switch
            {
                ExtrapolationMode.Constant => 0.0,
                ExtrapolationMode.Throw => throw new ArgumentOutOfRangeException(nameof(t), t, $"Value is outside table range [{_x[0]}, {_x[^1]}]"),
                ExtrapolationMode.NaN => double.NaN,
                _ => _interpolator.Differentiate(t)
            };
        }

        return _interpolator.Differentiate(t);
    }

    /// <summary>
    /// No range check is made here, so the extrapolation mode has no effect on integrals; the
    /// result is whatever the underlying interpolator returns, and NearestInterpolation throws
    /// NotSupportedException.
    /// </summary>
    public double Integrate(double t)
    {
        return _interpolator.Integrate(t);
    }

    /// <summary>
    /// Maps each InterpolationMethod to its wrapper; every one receives the already sorted arrays.
    /// An enum value outside the listed cases throws ArgumentOutOfRangeException.
    /// </summary>
    private static IInterpolation CreateInterpolator(
        InterpolationMethod method,
        double[] x,
        double[] y)
        => method switch
        {
            InterpolationMethod.Linear => LinearSpline.Create(x, y),
            InterpolationMethod.CubicNatural => CubicSpline.Create(x, y),
            InterpolationMethod.MonotonicCubic => MonotonicCubicSpline.Create(x, y),
            InterpolationMethod.Akima => AkimaSpline.Create(x, y),
            InterpolationMethod.Step => StepInterpolation.Create(x, y),
            InterpolationMethod.Nearest => NearestInterpolation.Create(x, y),
            _ => throw new ArgumentOutOfRangeException(nameof(method), method, "Unknown interpolation method")
        };
}
