using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>
/// The result of an isothermal flash that admits a solid phase: the fluid state together with
/// the solid (if any) in equilibrium with it.
/// </summary>
/// <param name="Status">Outcome of the flash, per <see cref="SolidFlashStatus"/>.</param>
/// <param name="T">Temperature.</param>
/// <param name="P">Pressure.</param>
/// <param name="Fluid">The fluid state.</param>
/// <param name="Solid">The solid in equilibrium; <see langword="null"/> when there is none.</param>
/// <param name="SolidAmount">Its mols.</param>
/// <param name="WaterLnFugacityGap">The gap in the logarithm of the water fugacity between the
/// solid and the fluid at the final state.</param>
/// <param name="MassBalanceResidual">The mass-balance residual at the final state.</param>
public sealed record SolidFlashResult(
    SolidFlashStatus Status,
    double T,
    double P,
    PhaseEquilibrium Fluid,
    SolidPhase? Solid,
    double SolidAmount,
    double WaterLnFugacityGap,
    double MassBalanceResidual)
{
    /// <summary>
    /// Convenience: whether the iteration reached its tolerance.
    /// </summary>
    public bool Converged => Status == SolidFlashStatus.Converged;

    /// <summary>
    /// Convenience: whether a solid is present
    /// (equivalently, <see cref="Solid"/> is non-null).
    /// </summary>
    public bool Found => Solid is not null;

    /// <summary>
    /// The water-only solid's mols; meaningful only when <see cref="WaterSolid"/> is present.
    /// </summary>
    public double WaterSolidAmount { get; init; }

    /// <summary>
    /// The water-only solid; <see langword="null"/> when none forms.
    /// </summary>
    public SolidPhase? WaterSolid { get; init; }
}
