/*
 * Carries one ion's charge, diameter, interaction constants and critical values as IonData.TryGet
 * fills them, and derives a Born radius and a temperature-shifted interaction energy.
 */
namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

public sealed class IonSpecies
{
    public required string Name { get; init; }

    public required int Charge { get; init; }

    public required double DiameterAngstrom { get; init; }

    public required double InteractionEnergyKelvin { get; init; }

    public required double InteractionEnergySlope { get; init; }

    public required double CriticalTemperatureKelvin { get; init; }

    public required double CriticalPressurePascal { get; init; }

    public required double AcentricFactor { get; init; }

    /// <summary>
    /// Cations add 0.1 Å to half the diameter, while anions and zero charge add 0.85 Å; sodium's
    /// 2.356 Å gives 1.278 Å.
    /// </summary>
    public double BornRadiusAngstrom => Charge > 0 ? 0.5 * DiameterAngstrom + 0.1 : 0.5 * DiameterAngstrom + 0.85;

    public double InteractionEnergy(double temperature) =>
        InteractionEnergyKelvin + InteractionEnergySlope * (temperature - IonData.ReferenceTemperature);
}
