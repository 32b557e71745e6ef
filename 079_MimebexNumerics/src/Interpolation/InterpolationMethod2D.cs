namespace Mimebex.Numerics.Interpolation;

/// <summary>
/// Interpolating methods applied over each grid cell when constructing a <see cref="InterpolationTable2D"/>.
/// </summary>
public enum InterpolationMethod2D
{
    /// <summary>Bilinear interpolation. First-order accurate within each cell.</summary>
    Bilinear,

    /// <summary>
    /// Bicubic interpolation. Second-order accurate within each cell, smoother results.
    /// Can produce values outside the convex hull of the four corners (overshoot).
    /// </summary>
    Bicubic,
}
