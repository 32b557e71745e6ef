using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>
///     The composition and fluid state at which a solid is in equilibrium with the fluid it
///     came from.
/// </summary>
/// <param name="Status">
///     Outcome of the search, per <see cref="SolidFormationStatus" />.
/// </param>
/// <param name="T">Temperature.</param>
/// <param name="P">Pressure.</param>
/// <param name="Solid">
///     Its composition and chemical-potential gaps; <see langword="null" /> when no solid was found.
/// </param>
/// <param name="Fluid">
///     The fluid state at which this solid is in equilibrium.
/// </param>
/// <param name="Evaluations">Fluid equilibrium evaluations spent on the search behind this result.</param>
public sealed record SolidFormation(
    SolidFormationStatus Status,
    double T,
    double P,
    SolidPhase? Solid,
    PhaseEquilibrium Fluid,
    int Evaluations)
{
    /// <summary>
    ///     Convenience: whether a result with a solid exists.
    /// </summary>
    public bool Found => Status == SolidFormationStatus.Found;

    /// <summary>
    ///     Convenience: whether a solid was found and the formation temperature is below the
    ///     normal freezing point of water (273.15 K).
    /// </summary>
    public bool BelowIcePoint => Found && T < 273.15;

    /// <summary>
    ///     The assembly chosen for this result, if any.
    /// </summary>
    public SolidAssembly? Assembly { get; init; }
}
