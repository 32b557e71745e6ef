using Mimebex.Engineering.Thermodynamics.Eos;

namespace Mimebex.Engineering.Thermodynamics.LabMatch;

/// <summary>A lab viscosity measurement at one condition.</summary>
/// <param name="Pressure">bara.</param>
/// <param name="Temperature">K.</param>
/// <param name="Phase">Which phase the measurement is on.</param>
/// <param name="Viscosity">Pa·s; null when there is no lab value.</param>
public sealed record ViscosityObservation(
    double Pressure, double Temperature, Phase Phase, double? Viscosity = null)
    : Observation;
