namespace Mimebex.Engineering.PTA.FracturedVertical;

/// <summary>
/// Fracture-response selector for the vertically fractured well model (built-in vertical-fracture
/// conductivity behavior).
/// </summary>
public enum FracturedVerticalKind
{
    /// <summary>Uniform-flux fracture: uniform flux along the fracture face.</summary>
    UniformFlux,

    /// <summary>Infinite-conductivity fracture: uniform pressure along the fracture (equalized face potential).</summary>
    InfiniteConductivity,

    /// <summary>
    /// Finite-conductivity fracture: finite dimensionless conductivity
    /// <c>FCD = kf wf / (k xf)</c>.
    /// </summary>
    FiniteConductivity,
}
