namespace Mimebex.Engineering.PTA.FracturedVertical;

/// <summary>
/// Fracture-response selector for the vertically fractured well model.
/// </summary>
public enum FracturedVerticalKind
{
    /// <summary>Uniform-flux fracture.</summary>
    UniformFlux,

    /// <summary>Infinite-conductivity fracture.</summary>
    InfiniteConductivity,

    /// <summary>Finite-conductivity fracture.</summary>
    FiniteConductivity,
}
