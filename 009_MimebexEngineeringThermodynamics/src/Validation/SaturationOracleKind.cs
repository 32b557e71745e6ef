namespace Mimebex.Engineering.Thermodynamics.Validation;

/// <summary>Which saturation quantity an oracle point pins.</summary>
public enum SaturationOracleKind
{
    BubblePressure,
    DewPressure,
    DewTemperature,
}
