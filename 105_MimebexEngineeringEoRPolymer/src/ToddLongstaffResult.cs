using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Snapshot of the Todd-Longstaff effective-viscosity blending at one operating condition.
/// </summary>
/// <param name="effectiveWaterViscosity">Mobile-water phase effective viscosity.</param>
/// <param name="effectivePolymerViscosity">Mobile-polymer phase effective viscosity.</param>
/// <param name="waterMultiplier">Instantaneous water fractional-flow correction factor.</param>
/// <param name="polymerMultiplier">Instantaneous polymer fractional-flow correction factor.</param>
public sealed class ToddLongstaffResult(
    Viscosity effectiveWaterViscosity,
    Viscosity effectivePolymerViscosity,
    double waterMultiplier,
    double polymerMultiplier)
{
    /// <summary>
    /// The constructor performs no checks; each property returns the argument exactly as passed, so
    /// callers own the validity of all four values.
    /// </summary>
    public Viscosity EffectiveWaterViscosity { get; } = effectiveWaterViscosity;

    public Viscosity EffectivePolymerViscosity { get; } = effectivePolymerViscosity;

    /// <summary>
    /// The multipliers are plain dimensionless doubles, unlike the two viscosities, which carry
    /// their units through Viscosity.
    /// </summary>
    public double WaterMultiplier { get; } = waterMultiplier;

    public double PolymerMultiplier { get; } = polymerMultiplier;
}
