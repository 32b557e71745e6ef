namespace Mimebex.Engineering.PTA.DualPorosity;

/// <summary>
/// Interporosity-flow formulation selector for the dual-porosity model.
/// </summary>
public enum DualPorosityKind
{
    /// <summary>Pseudosteady-state interporosity flow.</summary>
    PseudosteadyState,

    /// <summary>Transient interporosity flow.</summary>
    Transient,
}
