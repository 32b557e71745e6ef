using System.Collections.Generic;

namespace Mimebex.Numerics.Interpolation;

/// <summary>
/// Zero-order hold (step) interpolation. Returns the value at the largest sample point at or
/// below the query, i.e. the previous value holds until the next sample is reached.
/// </summary>
public sealed class StepInterpolation : IInterpolation
{
    private readonly MathNet.Numerics.Interpolation.StepInterpolation _inner;

    private StepInterpolation(MathNet.Numerics.Interpolation.StepInterpolation inner)
    {
        _inner = inner;
    }

    /// <summary>
    /// Exposes MathNet's step interpolation through InterpolationMethod.Step in
    /// InterpolationTable1D.
    /// </summary>
    public static StepInterpolation Create(IEnumerable<double> x, IEnumerable<double> y)
        => new(MathNet.Numerics.Interpolation.StepInterpolation.Interpolate(x, y));

    public double Interpolate(double t) => _inner.Interpolate(t);

    public double Differentiate(double t) => _inner.Differentiate(t);

    public double Integrate(double t) => _inner.Integrate(t);
}
