namespace Mimebex.Numerics.Interpolation;

/// <summary>
/// Interpolating method for constructing interpolation models.
/// </summary>
public enum InterpolationMethod
{
    /// <summary>Piecewise-linear interpolation. First-order accurate.</summary>
    Linear,

    /// <summary>
    /// Natural cubic spline interpolation. Second-order continuous; smooth across all points.
    /// </summary>
    CubicNatural,

    /// <summary>
    /// Monotonic cubic interpolation (PCHIP). Smooth, monotone in every segment, no overshoot.
    /// Preferred for physical time-series data.
    /// </summary>
    MonotonicCubic,

    /// <summary>
    /// Akima spline interpolation. Smooth curve passing through all points with less oscillation
    /// near steep gradients than <see cref="CubicNatural"/>.
    /// </summary>
    Akima,

    /// <summary>Zero-order hold (step) interpolation.</summary>
    Step,

    /// <summary>Nearest-neighbour interpolation. Returns value of the closest table point.</summary>
    Nearest
}
