using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Chemical;

/// <summary>
/// The standard dimensionless capillary number:
/// Nc = μv / σ, viscous over capillary force.
/// </summary>
public static class CapillaryNumber
{
    /// <summary>Centipoise → pascal-second (SI). 1 cP = 1e-3 Pa·s.</summary>
    public const double CentipoiseToPascalSecond = 1.0e-3;

    /// <summary>Dynes-per-centimetre → newton-per-metre (SI). 1 dyne/cm = 1e-3 N/m.</summary>
    public const double DynesPerCmToNewtonPerMeter = 1.0e-3;

    /// <summary>Feet-per-day → metre-per-second (SI). Exact value: 0.3048 / 86 400 ≈ 3.528e-6
    /// m/s per ft/day.</summary>
    public const double FeetPerDayToMetersPerSecond = 0.3048 / 86_400.0;

    /// <summary>Nc = μ · v / σ. Viscosity in cP and interfacial tension in dyne/cm carry the same
    /// 1e-3 factor to SI, so the ratio with v in m/s is dimensionless.</summary>
    /// <param name="viscosity">Displacing-phase viscosity μ — within the viscosity library
    /// bounds.</param>
    /// <param name="velocity">Darcy velocity v — within the velocity library bounds
    /// [<see cref="VelocityBounds.Any"/>].</param>
    /// <param name="interfacialTension">Interfacial tension σ at the displacement front — within
    /// <see cref="ChemicalBounds.MicroemulsionIft"/>.</param>
    /// <returns>Nc in dimensionless units.</returns>
    public static double FromDarcy(Viscosity viscosity, Velocity velocity, InterfacialTension interfacialTension)
    {
        ViscosityBounds.Any.Validate(viscosity, nameof(viscosity));
        VelocityBounds.Any.Validate(velocity, nameof(velocity));
        ChemicalBounds.MicroemulsionIft.Validate(interfacialTension, nameof(interfacialTension));

        // The cP and dyne/cm factors to SI are both 1e-3 and cancel, so the raw values give Nc
        // directly with v in m/s. For example, 1 cP × 1e-5 m/s / 0.001 dyne/cm = 1e-2.
        double nc = (viscosity.CP * velocity.MPerS) / interfacialTension.DynesPerCm;

        // In-range inputs can still exceed the [0, 10] bound: a fast front over an IFT near 1e-8
        // dyne/cm throws here.
        ChemicalBounds.CapillaryNumber.Validate(nc, nameof(nc));
        return nc;
    }
}
