using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Canonical viscosity bounds, expressed in <c>cP</c> so the message can
/// report the value in the display unit a user would recognise. Values are
/// compared against <see cref="Viscosity.CP"/>.
/// </summary>
public static class ViscosityBounds
{
    private static Func<Viscosity, double> Cp => v => v.CP;

    /// <summary>
    /// Physically plausible envelope for any viscosity, in cP.
    /// </summary>
    public static readonly MeasureBounds<Viscosity> Any = new(
        Name: "Viscosity",
        Measure: Cp,
        Unit: "cP",
        Min: 0.001,
        Max: 1.0E7);

    /// <summary>
    /// Oil viscosity envelope, in cP. Used as the parent of dead and live
    /// oil bounds.
    /// </summary>
    public static readonly MeasureBounds<Viscosity> Oil = new(
        Name: "Oil Viscosity",
        Measure: Cp,
        Unit: "cP",
        Min: 0.05,
        Max: 1.0E7,
        OperationalMin: 0.2,
        OperationalMax: 100.0,
        Wider: Any);

    public static readonly MeasureBounds<Viscosity> DeadOil = new(
        Name: "Dead Oil Viscosity",
        Measure: Cp,
        Unit: "cP",
        Min: 0.05,
        Max: 1.0E7,
        OperationalMin: 1.0,
        OperationalMax: 1000.0,
        Wider: Oil);

    public static readonly MeasureBounds<Viscosity> LiveOil = new(
        Name: "Live Oil Viscosity",
        Measure: Cp,
        Unit: "cP",
        Min: 0.05,
        Max: 1.0E7,
        OperationalMin: 0.2,
        OperationalMax: 50.0,
        Wider: Oil);

    public static readonly MeasureBounds<Viscosity> Gas = new(
        Name: "Gas Viscosity",
        Measure: Cp,
        Unit: "cP",
        Min: 0.005,
        Max: 0.2,
        OperationalMin: 0.01,
        OperationalMax: 0.04,
        Wider: Any);

    public static readonly MeasureBounds<Viscosity> Water = new(
        Name: "Water Viscosity",
        Measure: Cp,
        Unit: "cP",
        Min: 0.05,
        Max: 40.0,
        OperationalMin: 0.2,
        OperationalMax: 1.0,
        Wider: Any);
}
