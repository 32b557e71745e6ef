using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Abstractions;

/// <summary>
/// Defines a contract for providing access to gas-phase physical properties, including density, viscosity, and
/// compressibility factor, as a function of pressure and temperature, as well as the specific gravity of the gas.
/// </summary>
/// <remarks>Implementations of this interface enable retrieval of key gas properties required for reservoir
/// engineering, PVT analysis, or process calculations. All returned values are for the gas phase only and may depend on
/// the specific gas composition represented by the specific gravity. Thread safety depends on the implementation; refer
/// to the documentation for each provider for concurrency guarantees.</remarks>
public interface IGasPropProvider
{
    /// <summary>
    /// Gets the specific gravity of the gas, relative to air at standard conditions.
    /// </summary>
    /// <remarks>Specific gravity is a dimensionless quantity used to compare the density of the gas to that
    /// of air, which is defined as 1.0 at standard temperature and pressure. This value is commonly required for
    /// calculations involving gas density, buoyancy, or flow behavior.</remarks>
    GasSpecificGravity GasSpecificGravity { get; }

    /// <summary>
    /// Gets a value representing the gas compressibility factor (Z-factor) at the specified pressure and temperature.
    /// </summary>
    /// <param name="p">The absolute pressure at which to evaluate the gas compressibility factor.</param>
    /// <param name="t">The temperature at which to evaluate the gas compressibility factor.</param>
    /// <returns>A <see cref="GasCompressibilityFactor"/> instance representing the gas compressibility factor at the given
    /// pressure and temperature.</returns>
    GasCompressibilityFactor GasZFactor(Pressure p, Temperature t);

    /// <summary>
    /// Gets the density of the gas at the specified pressure and temperature.
    /// </summary>
    /// <param name="p">The absolute pressure at which to determine the gas density.</param>
    /// <param name="t">The temperature at which to determine the gas density.</param>
    /// <returns>A <see cref="Density"/> value representing the gas density at the specified pressure and temperature.</returns>
    Density GasDensity(Pressure p, Temperature t);

    /// <summary>
    /// Gets the viscosity of the gas at the specified pressure and temperature.
    /// </summary>
    /// <param name="p">The absolute pressure at which to measure the gas viscosity.</param>
    /// <param name="t">The temperature at which to measure the gas viscosity.</param>
    /// <returns>A <see cref="Viscosity"/> value representing the gas viscosity at the given pressure and temperature.</returns>
    Viscosity GasViscosity(Pressure p, Temperature t);

    /// <summary>
    /// This is a default interface method, so implementers inherit it without writing it and may
    /// declare their own. Unless the implementing class declares it, it can only be called through
    /// an IGasPropProvider-typed reference.
    /// </summary>
    public GasState GetGasState(Pressure p, Temperature t)
    {
        // Arguments to GasState.From are evaluated left to right, so density, viscosity and
        // Z-factor are queried in that order.
        return GasState.From(this, p, t);
    }
}
