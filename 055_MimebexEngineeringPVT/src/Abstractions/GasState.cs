using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Abstractions;

/// <summary>
/// Represents gas phase physical properties at a given pressure and temperature, including density, viscosity, and
/// Z-factor.
/// </summary>
/// <param name="Density">The density of the gas, typically measured in mass per unit volume (for example, kg/m³ or slug/ft³).</param>
/// <param name="Viscosity">The dynamic viscosity of the gas, typically measured in millipascal-seconds (mPa·s) or cP.</param>
/// <param name="ZFactor">The compressibility factor (Z-factor) of the gas, which indicates the deviation from ideal gas behavior. Dimensionless.</param>
public record GasState(Density Density, Viscosity Viscosity, GasCompressibilityFactor ZFactor)
{
    /// <summary>
    /// Creates a gas state from the properties reported by a gas property provider at the given pressure and temperature.
    /// </summary>
    public static GasState From(IGasPropProvider gas, Pressure p, Temperature t)
    {
        // Three separate provider calls are made with the same p and t, so the state is only as
        // consistent as the provider's answers. A null provider throws before any state is built.
        return new GasState(gas.GasDensity(p, t), gas.GasViscosity(p, t), gas.GasZFactor(p, t));
    }
}
