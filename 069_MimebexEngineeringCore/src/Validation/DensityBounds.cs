using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Validation bounds for the <see cref="Density"/> value object.
/// </summary>
public static class DensityBounds
{
    /// <summary>
    /// Declared above the bounds because static initializers run in textual order; placed below, it
    /// would still be null when Any, Oil, Gas and Water are built. Every Min and Max here is read
    /// in g/cm3, so changing this accessor's unit means rescaling all four sets of limits.
    /// </summary>
    private static System.Func<Density, double> GPerCm3 { get; } = d => d.GPerCm3;

    /// <summary>
    /// Any positive density, from light gases up to roughly halite density.
    /// </summary>
    public static readonly MeasureBounds<Density> Any = new(
        Name: "Density",
        Measure: GPerCm3,
        Unit: "g/cm3",
        Min: 0.0001,
        Max: 3.0);

    /// <summary>
    /// Oil density. Light crude near 0.70 g/cm3; bitumen heavy crude near 1.05 g/cm3.
    /// </summary>
    public static readonly MeasureBounds<Density> Oil = new(
        Name: "Oil Density",
        Measure: GPerCm3,
        Unit: "g/cm3",
        Min: 0.5,
        Max: 1.1,
        OperationalMin: 0.7,
        OperationalMax: 0.95,
        Wider: Any);

    /// <summary>
    /// Natural gas density. Near zero (very low molecular weight) up to abandoned-wellbore
    /// potential CO2 at roughly 0.2 g/cm3.
    /// </summary>
    public static readonly MeasureBounds<Density> Gas = new(
        Name: "Gas Density",
        Measure: GPerCm3,
        Unit: "g/cm3",
        Min: 0.0001,
        Max: 0.5,
        OperationalMin: 0.001,
        OperationalMax: 0.2,
        Wider: Any);

    /// <summary>
    /// Water density. Fresh water 1.0 g/cm3; brine up to saturated halite near 1.2 g/cm3.
    /// </summary>
    public static readonly MeasureBounds<Density> Water = new(
        Name: "Water Density",
        Measure: GPerCm3,
        Unit: "g/cm3",
        Min: 0.9,
        Max: 1.3,
        OperationalMin: 1.0,
        OperationalMax: 1.15,
        Wider: Any);
}
