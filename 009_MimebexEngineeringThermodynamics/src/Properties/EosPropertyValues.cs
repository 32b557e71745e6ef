namespace Mimebex.Engineering.Thermodynamics.Properties;

/// <summary>
/// Thermophysical properties of a single-phase EoS state.
/// </summary>
public readonly record struct EosPropertyValues(
    double Gibbs,
    double InternalEnergy,
    double Helmholtz,
    double Enthalpy,
    double Entropy,
    double Cp,
    double Cv,
    double MolarVolume,
    double JouleThomson,
    double SpeedOfSound,
    double IsothermalCompressibility,
    double ThermalExpansivity);
