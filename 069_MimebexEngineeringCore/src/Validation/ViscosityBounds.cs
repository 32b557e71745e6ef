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
        name: "Viscosity",
        fromValue: Cp,
        displayUnit: "cP",
        min: 0.001,
        max: 1.0E7);

    /// <summary>
    /// Oil viscosity envelope, in cP. Used as the parent of dead and live
    /// oil bounds.
    /// </summary>
    public static readonly MeasureBounds<Viscosity> Oil = new(
        name: "Oil Viscosity",
        fromValue: Cp,
        displayUnit: "cP",
        min: 0.05,
        max: 1.0E7,
        typicalMin: 0.2,
        typicalMax: 100.0,
        parent: Any);

    public static readonly MeasureBounds<Viscosity> DeadOil = new(
        name: "Dead Oil Viscosity",
        fromValue: Cp,
        displayUnit: "cP",
        min: 0.05,
        max: 1.0E7,
        typicalMin: 1.0,
        typicalMax: 1000.0,
        parent: Oil);

    public static readonly MeasureBounds<Viscosity> LiveOil = new(
        name: "Live Oil Viscosity",
        fromValue: Cp,
        displayUnit: "cP",
        min: 0.05,
        max: 1.0E7,
        typicalMin: 0.2,
        typicalMax: 50.0,
        parent: Oil);

    public static readonly MeasureBounds<Viscosity> Gas = new(
        name: "Gas Viscosity",
        fromValue: Cp,
        displayUnit: "cP",
        min: 0.005,
        max: 0.2,
        typicalMin: 0.01,
        typicalMax: 0.04,
        parent: Any);

    public static readonly MeasureBounds<Viscosity> Water = new(
        name: "Water Viscosity",
        fromValue: Cp,
        displayUnit: "cP",
        min: 0.05,
        max: 40.0,
        typicalMin: 0.2,
        typicalMax: 1.0,
        parent: Any);
}
