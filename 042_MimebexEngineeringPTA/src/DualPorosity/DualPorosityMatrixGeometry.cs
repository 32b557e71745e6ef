namespace Mimebex.Engineering.PTA.DualPorosity;

/// <summary>
/// Matrix-block geometry selector for the dual-porosity interporosity term.
/// </summary>
public enum DualPorosityMatrixGeometry
{
    /// <summary>Rectangular matrix slabs.</summary>
    Slabs,

    /// <summary>Spherical matrix blocks.</summary>
    Spheres,
}
