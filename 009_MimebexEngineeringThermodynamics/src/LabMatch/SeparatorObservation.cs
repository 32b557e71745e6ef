namespace Mimebex.Engineering.Thermodynamics.LabMatch;

/// <summary>A separator test result.</summary>
/// <param name="TotalGor">The total gas-oil ratio, when measured.</param>
/// <param name="Bo">The oil formation volume factor, when measured.</param>
/// <param name="StockTankOilMw">The stock-tank oil molar mass, when measured.</param>
public sealed record SeparatorObservation(
    double? TotalGor = null,
    double? Bo = null,
    double? StockTankOilMw = null)
    : Observation;
