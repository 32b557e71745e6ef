using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process;

/// <summary>
/// Transport properties of an equilibrium phase, in SI.
///
/// Every transport model is written against the evaluations the state has already
/// paid for: temperature in K, pressure in Pa, the mole fractions, the components,
/// and the molar density in mol/m³ — the state's own molar volume, reused, never
/// recomputed. A phase transport has to ride on its equilibrium: a multiphase
/// stream carries a flowing liquid and a flowing vapour, and each has exactly the
/// viscosity, conductivity and interfacial tension of that phase, read at the
/// conditions it actually flows at.
/// </summary>
internal static class PhaseTransport
{
    /// <summary>The dynamic viscosity of the phase, in Pa.s.</summary>
    public static double Viscosity(IViscosityModel model, EquilibriumPhase phase)
    {
        // The model is passed straight through; only the phase is checked here.
        ArgumentNullException.ThrowIfNull(phase);

        var state = phase.State;
        var molarVolume = state.MolarVolume;

        // The model takes a molar density, the reciprocal of the molar volume. A zero volume would
        // give an infinite density and a negative one a negative density. NaN fails both
        // comparisons, so IsFinite catches it. For example, 2.5e-5 m³/mol gives 40 000 mol/m³.
        if (molarVolume <= 0.0 || !double.IsFinite(molarVolume))
        {
            throw new ArgumentOutOfRangeException(
                nameof(phase), molarVolume,
                "Viscosity needs a positive finite molar volume.");
        }

        // The argument order is fixed: temperature, pressure, mole fractions, components, then
        // molar density.
        return model.Calculate(
            state.T,
            state.P,
            state.Mixture.GetMoleFractions(),
            state.Mixture.GetComponents(),
            1.0 / molarVolume);
    }

    /// <summary>The thermal conductivity of the phase, in W/(m.K).</summary>
    public static double ThermalConductivity(IThermalConductivityModel model, EquilibriumPhase phase)
    {
        ArgumentNullException.ThrowIfNull(phase);

        var state = phase.State;
        var molarVolume = state.MolarVolume;

        if (molarVolume <= 0.0 || !double.IsFinite(molarVolume))
        {
            throw new ArgumentOutOfRangeException(
                nameof(phase), molarVolume,
                "Thermal conductivity needs a positive finite molar volume.");
        }

        return model.Calculate(
            state.T,
            state.P,
            state.Mixture.GetMoleFractions(),
            state.Mixture.GetComponents(),
            1.0 / molarVolume);
    }

    /// <summary>
    /// The vapour–liquid interfacial tension, in N/m.
    ///
    /// The correlation needs both bulk phases — the liquid and the vapour of one
    /// <see cref="PhaseEquilibrium"/>. This throws when the equilibrium lacks either
    /// phase, or when either molar volume is not positive and finite.
    /// </summary>
    public static double InterfacialTension(
        IInterfacialTensionModel model,
        PhaseEquilibrium equilibrium)
    {
        ArgumentNullException.ThrowIfNull(equilibrium);

        // If either V or L is not positive, the equilibrium is rejected before Liquid or Vapor is
        // read. The exception reports PhaseCount, not V or L.
        if (equilibrium.V <= 0.0 || equilibrium.L <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(equilibrium), equilibrium.PhaseCount,
                "Interfacial tension needs a vapour phase and a hydrocarbon liquid.");
        }

        var liquid = equilibrium.Liquid;
        var vapor = equilibrium.Vapor;

        var liquidMolarVolume = liquid.MolarVolume;
        var vaporMolarVolume = vapor.MolarVolume;

        // Both volumes are tested together because each becomes a density argument.
        if (liquidMolarVolume <= 0.0 || !double.IsFinite(liquidMolarVolume)
            || vaporMolarVolume <= 0.0 || !double.IsFinite(vaporMolarVolume))
        {
            throw new ArgumentOutOfRangeException(
                nameof(equilibrium), liquidMolarVolume,
                "Interfacial tension needs a positive finite molar volume on the liquid and the vapour.");
        }

        // The component list comes from the liquid only. Liquid arguments always come before
        // vapour ones, both for the fractions and for the densities.
        return model.Calculate(
            liquid.Mixture.GetMoleFractions(),
            vapor.Mixture.GetMoleFractions(),
            liquid.Mixture.GetComponents(),
            1.0 / liquidMolarVolume,
            1.0 / vaporMolarVolume);
    }
}
