using System;
using System.Linq;

namespace Mimebex.Numerics.Interpolation;

/// <summary>2D interpolation table over a rectangular grid.</summary>
public sealed class InterpolationTable2D
{
    private readonly double[] _x;
    private readonly double[] _y;
    private readonly double[,] _z;
    private readonly IInterpolation2D _interpolator;
    private readonly ExtrapolationMode _extrapolation;

    public double XMin => _x[0];

    public double XMax => _x[^1];

    public double YMin => _y[0];

    public double YMax => _y[^1];

    public int XCount => _x.Length;

    public int YCount => _y.Length;

    public InterpolationMethod2D Method { get; }

    public ExtrapolationMode Extrapolation => _extrapolation;

    private InterpolationTable2D(
        double[] x,
        double[] y,
        double[,] z,
        IInterpolation2D interpolator,
        InterpolationMethod2D method,
        ExtrapolationMode extrapolation)
    {
        _x = x;
        _y = y;
        _z = z;
        _interpolator = interpolator;
        Method = method;
        _extrapolation = extrapolation;
    }

    /// <summary>
    /// Creates a 2D interpolation table from a grid (in original coordinates).
    /// x and y arrays must be sorted ascending with unique values.
    /// </summary>
    /// <param name="extrapolation">
    /// Controls out-of-range behaviour. Defaults to <see cref="ExtrapolationMode.Constant"/> because
    /// the underlying <see cref="BilinearInterpolation"/> clamps internally — extrapolating beyond
    /// the grid boundary is fundamentally ill-defined for a bilinear surface, and silently evaluating
    /// it would mislead callers. <see cref="ExtrapolationMode.Linear"/> is rejected at construction
    /// (not extrapolatable on a rectilinear grid); <see cref="ExtrapolationMode.NaN"/> and
    /// <see cref="ExtrapolationMode.Throw"/> are honoured.
    /// </param>
    public static InterpolationTable2D Create(
        double[] x,
        double[] y,
        double[,] z,
        InterpolationMethod2D method = InterpolationMethod2D.Bilinear,
        ExtrapolationMode extrapolation = ExtrapolationMode.Constant)
    {
        if (x is null) throw new ArgumentNullException(nameof(x));
        if (y is null) throw new ArgumentNullException(nameof(y));
        if (z is null) throw new ArgumentNullException(nameof(z));
        // Linear is rejected before any interpolator is built, so Interpolate never receives it.
        if (extrapolation == ExtrapolationMode.Linear)
            throw new NotSupportedException(
                "InterpolationTable2D does not support ExtrapolationMode.Linear — the 2D interpolators clamp at the grid boundary and cannot extend the boundary gradient. Use Constant, NaN, or Throw for out-of-range behaviour.");

        // This method checks only for null; size and ordering checks are left to the chosen
        // interpolator's Create.
        IInterpolation2D interpolator = method switch
        {
            InterpolationMethod2D.Bilinear => new BilinearAdapter(BilinearInterpolation.Create(x, y, z)),
            InterpolationMethod2D.Bicubic => new BicubicAdapter(BicubicInterpolation.Create(x, y, z)),
            _ => throw new ArgumentOutOfRangeException(nameof(method), method, "Unknown 2D interpolation method")
        };

        // Range checks in Interpolate read the x and y arrays exactly as the caller passed them.
        return new InterpolationTable2D(x, y, z, interpolator, method, extrapolation);
    }

    /// <summary>
    /// Interpolates at the given (x, y) point.
    /// </summary>
    public double Interpolate(double x, double y)
    {
        // The range is inclusive, so boundary points skip extrapolation. NaN coordinates fail
        // every comparison and also go straight to the interpolator.
        if (x < _x[0] || x > _x[^1] || y < _y[0] || y > _y[^1])
        {
            // Constant clamps each axis on its own, so a point beyond a corner takes the corner
            // value. For x in [0, 10] and y in [0, 5], the query (12, -1) is evaluated at (10, 0).
            return _extrapolation switch
            {
                ExtrapolationMode.Constant => _interpolator.Interpolate(
                    Clamp(x, _x),
                    Clamp(y, _y)),
                ExtrapolationMode.Throw => throw new ArgumentOutOfRangeException(
                    nameof(x), (x, y), $"Value is outside table range x∈[{_x[0]}, {_x[^1]}], y∈[{_y[0]}, {_y[^1]}]"),
                ExtrapolationMode.NaN => double.NaN,
                // Linear is rejected at Create; exhaustiveness below covers any future enum addition.
                _ => throw new NotSupportedException($"Unsupported extrapolation mode '{_extrapolation}' for InterpolationTable2D."),
            };
        }

        return _interpolator.Interpolate(x, y);
    }

    private static double Clamp(double v, double[] arr) => Math.Clamp(v, arr[0], arr[^1]);

    /// <summary>
    /// Lets the table hold either interpolator behind a single call.
    /// </summary>
    private interface IInterpolation2D
    {
        double Interpolate(double x, double y);
    }

    private sealed class BilinearAdapter : IInterpolation2D
    {
        private readonly BilinearInterpolation _inner;
        public BilinearAdapter(BilinearInterpolation inner) => _inner = inner;
        public double Interpolate(double x, double y) => _inner.Interpolate(x, y);
    }

    private sealed class BicubicAdapter : IInterpolation2D
    {
        private readonly BicubicInterpolation _inner;
        public BicubicAdapter(BicubicInterpolation inner) => _inner = inner;
        public double Interpolate(double x, double y) => _inner.Interpolate(x, y);
    }
}
