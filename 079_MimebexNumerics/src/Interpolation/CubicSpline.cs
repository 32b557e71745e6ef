/*
 * Wraps a natural cubic spline from Math.NET Numerics behind IInterpolation; Create fits it to the
 * x and y samples, and the value, derivative and integral calls pass straight through to that
 * inner spline.
 */
using System.Collections.Generic;

namespace Mimebex.Numerics.Interpolation;

public sealed class CubicSpline : IInterpolation
{
    private readonly MathNet.Numerics.Interpolation.CubicSpline _inner;

    private CubicSpline(MathNet.Numerics.Interpolation.CubicSpline inner)
    {
        _inner = inner;
    }

    public static CubicSpline Create(IEnumerable<double> x, IEnumerable<double> y)
        => new(MathNet.Numerics.Interpolation.CubicSpline.InterpolateNatural(x, y));

    public double Interpolate(double t) => _inner.Interpolate(t);

    public double Differentiate(double t) => _inner.Differentiate(t);

    public double Integrate(double t) => _inner.Integrate(t);
}
