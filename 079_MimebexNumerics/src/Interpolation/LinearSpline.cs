/*
 * Adapts the piecewise-linear spline from Math.NET Numerics to IInterpolation; Create fits it to
 * the x and y samples, and each value, derivative and integral call is forwarded unchanged to the
 * inner spline.
 */
using System.Collections.Generic;

namespace Mimebex.Numerics.Interpolation;

public sealed class LinearSpline : IInterpolation
{
    private readonly MathNet.Numerics.Interpolation.LinearSpline _inner;

    private LinearSpline(MathNet.Numerics.Interpolation.LinearSpline inner)
    {
        _inner = inner;
    }

    public static LinearSpline Create(IEnumerable<double> x, IEnumerable<double> y)
        => new(MathNet.Numerics.Interpolation.LinearSpline.Interpolate(x, y));

    public double Interpolate(double t) => _inner.Interpolate(t);

    public double Differentiate(double t) => _inner.Differentiate(t);

    public double Integrate(double t) => _inner.Integrate(t);
}
