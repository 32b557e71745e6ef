using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Reservoir lithology classification used by the screening gate.
/// </summary>
public enum ReservoirLithology
{
    /// <summary>Sandstone reservoir.</summary>
    Sandstone,

    /// <summary>Carbonate reservoir.</summary>
    Carbonate,

    /// <summary>Other or unspecified lithology.</summary>
    Other
}

/// <summary>
/// Injection mode of the polymer injector.
/// </summary>
public enum InjectionMode
{
    /// <summary>Matrix injection.</summary>
    Matrix,

    /// <summary>Fracture injection.</summary>
    Fracture
}

/// <summary>
/// Hall-plot signature interpretation thresholds.
/// </summary>
public enum HallPlotSignature
{
    /// <summary>Viscosity-consistent: pressure rises in line with added viscosity.</summary>
    ConsistentWithViscosity,

    /// <summary>Plugging: hyperbolic-binomial rise above the reference dP/dV signature.</summary>
    Plugging,

    /// <summary>Fracturing: sub-linear pressure signature relative to added viscosity.</summary>
    Fracturing
}

/// <summary>
/// Traffic-light verdict the post-run screening module assigns to a run.
/// </summary>
public enum ScreenVerdict
{
    /// <summary>Run is consistent with viscosifying-only behaviour.</summary>
    Pass,

    /// <summary>Behaviour is borderline; manual review is recommended.</summary>
    Caution,

    /// <summary>Run is inconsistent with viscosifying behaviour (plugging or fracturing).</summary>
    Fail
}
