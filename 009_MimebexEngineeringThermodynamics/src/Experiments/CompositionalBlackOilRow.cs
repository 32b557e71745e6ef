namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>
/// One row of a compositional black-oil table: pressure, solution gas oil ratio, and the
/// oil and gas formation volume factors, viscosities, and oil density at (T, p).
/// </summary>
/// <param name="Pressure">Pressure (Pa)</param>
/// <param name="SolutionGor">Solution gas oil ratio Rs</param>
/// <param name="OilFormationVolumeFactor">Oil formation volume factor Bo [m³/m³]</param>
/// <param name="GasFormationVolumeFactor">Gas formation volume factor Bg from (Z, T, p)</param>
/// <param name="OilViscosity">Oil viscosity</param>
/// <param name="GasViscosity">Gas viscosity</param>
/// <param name="OilDensity">Oil density</param>
/// <param name="GasZFactor">EoS z-factor of the hydrocarbon gas at (T, p)</param>
/// <param name="Undersaturated">True on the undersaturated branch, false at/below saturation</param>
public readonly record struct CompositionalBlackOilRow(
    double Pressure,
    double SolutionGor,
    double OilFormationVolumeFactor,
    double GasFormationVolumeFactor,
    double OilViscosity,
    double GasViscosity,
    double OilDensity,
    double GasZFactor,
    bool Undersaturated);
