using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for dimensionless pseudo-reduced properties.
/// </summary>
public static class ReducedPropertyBounds
{
    /// <summary>
    /// Both accessors must stay above Pressure and Temperature, because static initializers run in
    /// textual order and would otherwise pass null. The limits compare the raw dimensionless value.
    /// </summary>
    private static System.Func<GasReducedPressure, double> PprAccessor { get; } = p => p.Dmnl;
    private static System.Func<GasReducedTemperature, double> TprAccessor { get; } = t => t.Dmnl;

    /// <summary>
    /// Ppr. Sub-critical through super-critical: operational span 0.5 to 15.
    /// </summary>
    public static readonly MeasureBounds<GasReducedPressure> Pressure = new(
        Name: "Pseudo-Reduced Pressure",
        Measure: PprAccessor,
        Unit: "-",
        Min: 0.01,
        Max: 30.0,
        OperationalMin: 0.5,
        OperationalMax: 15.0);

    /// <summary>
    /// Tpr. Near unity at reservoir; operational span 1.05 to 2.
    /// </summary>
    public static readonly MeasureBounds<GasReducedTemperature> Temperature = new(
        Name: "Pseudo-Reduced Temperature",
        Measure: TprAccessor,
        Unit: "-",
        Min: 1.0,
        Max: 3.5,
        OperationalMin: 1.05,
        OperationalMax: 2.0);
}
