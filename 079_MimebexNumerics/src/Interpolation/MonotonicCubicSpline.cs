using System.Collections.Generic;

namespace Mimebex.Numerics.Interpolation;

/// <summary>
/// Monotone cubic interpolation using the PCHIP (Fritsch-Carlson) method.
///
/// Guarantees that interpolated values never overshoot the data between adjacent
/// sample points; intended for physical time-series where ringing must be suppressed.
/// </summary>
public sealed class MonotonicCubicSpline : IInterpolation
{
    /// <summary>
    /// Uses the same MathNet cubic spline type as CubicSpline; only the construction differs.
    /// </summary>
    private readonly MathNet.Numerics.Interpolation.CubicSpline _inner;

    private MonotonicCubicSpline(MathNet.Numerics.Interpolation.CubicSpline inner)
    {
        _inner = inner;
    }

    /// <summary>
    /// Samples are passed on as given; InterpolationTable1D sorts them by x before calling this.
    /// </summary>
    public static MonotonicCubicSpline Create(IEnumerable<double> x, IEnumerable<double> y)
        => new(MathNet.Numerics.Interpolation.CubicSpline.InterpolatePchip(x, y));

    public double Interpolate(double t) => _inner.Interpolate(t);

    public double Differentiate(double t) => _inner.Differentiate(t);

    public double Integrate(double t) => _inner.Integrate(t);
}
