namespace Mimebex.Engineering.Thermodynamics.Eos;

/// <summary>
/// The residual-derived thermodynamic properties of one phase, evaluated together at a
/// single root of the cubic.
/// </summary>
internal readonly record struct DerivedPhaseProperties(
    double CpDeparture,
    double CvDeparture,
    double Cp,
    double Cv,
    double JouleThomson,
    double SpeedOfSound,
    double IsothermalCompressibility,
    double ThermalExpansivity,
    double DPdT,
    double DPdV,
    double D2PdT2,
    double MolarVolume);
