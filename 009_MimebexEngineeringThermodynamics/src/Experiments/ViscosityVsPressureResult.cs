namespace Mimebex.Engineering.Thermodynamics.Experiments;

using System;

using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

/// <summary>Result of a pressure-sweep viscosity experiment.</summary>
/// <param name="T">Temperature of the experiment, K.</param>
/// <param name="Pressures">Swept pressures, Pa. Same length as every other sweep array.</param>
/// <param name="LiquidViscosity">
/// Per-pressure liquid viscosity, Pa·s. Entries that are not finite mark a pressure
/// where the liquid phase is not populated.
/// </param>
/// <param name="VaporViscosity">Per-pressure vapor viscosity, Pa·s. Not finite where the vapor phase is not populated.</param>
/// <param name="VaporMoleFraction">Per-pressure vapor mole fraction.</param>
/// <param name="IsTwoPhase">Per-pressure flag; <c>true</c> where both phases are present.</param>
/// <param name="ModelName">Human-readable description of the viscosity model(s) used.</param>
/// <param name="SaturationFound">Whether a saturation pressure was found.</param>
/// <param name="SaturationPressure">Saturation pressure, Pa.</param>
/// <param name="SaturationKind">Underlying VLE solve path (<see cref="SaturationKind"/>).</param>
/// <param name="SaturationConverged">Whether that sub-solve met its tolerance.</param>
public readonly record struct ViscosityVsPressureResult(
    double T,
    double[] Pressures,
    double[] LiquidViscosity,
    double[] VaporViscosity,
    double[] VaporMoleFraction,
    bool[] IsTwoPhase,
    string ModelName,
    bool SaturationFound,
    double SaturationPressure,
    SaturationKind SaturationKind,
    bool SaturationConverged)
{
    /// <summary>
    /// <see langword="true"/> when <see cref="SaturationFound"/> is <see langword="true"/>,
    /// the sub-solve converged, and <see cref="SaturationPressure"/> is finite.
    /// </summary>
    public bool IsSaturationTrustworthy
        => SaturationFound
           && SaturationConverged
           && double.IsFinite(SaturationPressure);

    /// <summary>
    /// Reports whether <paramref name="phase"/> is populated at sweep index
    /// <paramref name="index"/>: <see langword="true"/> iff the corresponding viscosity
    /// is finite.
    /// </summary>
    public bool HasPhase(int index, Phase phase)
    {
        // The bound comes from Pressures but the phase arrays are indexed, so every sweep array
        // must share its length. On an empty sweep every index is rejected.
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, Pressures.Length);
        ArgumentOutOfRangeException.ThrowIfNegative(index);

        // Any phase other than Liquid reads the vapor array, so an unrecognised Phase value
        // reports the vapor entry rather than throwing.
        return phase switch
        {
            Phase.Liquid => double.IsFinite(LiquidViscosity[index]),
            _            => double.IsFinite(VaporViscosity[index]),
        };
    }

    /// <summary>
    /// Returns the viscosity (Pa·s) of <paramref name="phase"/> at sweep index
    /// <paramref name="index"/>, or NaN if the phase was not populated.
    /// </summary>
    public double ViscosityOf(int index, Phase phase)
    {
        // Same bound rule as HasPhase: Pressures.Length must equal the viscosity arrays' length.
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, Pressures.Length);
        ArgumentOutOfRangeException.ThrowIfNegative(index);

        // The stored value is returned as is, so a non-finite entry passes straight through. Test
        // with HasPhase before using the number.
        return phase switch
        {
            Phase.Liquid => LiquidViscosity[index],
            _            => VaporViscosity[index],
        };
    }
}
