using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Canonical temperature bounds, evaluated both in <c>degF</c> and in Rankine
/// (<c>degR</c>) so the message can report the value in a unit a user would
/// recognise. The hard envelope (<see cref="Any"/>) spans -40 to 700 degF;
/// the typical envelope (<see cref="Reservoir"/>) covers the range a
/// commercial reservoir is typically found at.
/// </summary>
public static class TemperatureBounds
{
    private static Func<Temperature, double> Fahrenheit => t => t.DegF;
    private static Func<Temperature, double> Rankine => t => t.DegR;

    /// <summary>
    /// Physically plausible envelope for any temperature.
    /// Expressed in Fahrenheit: -40 to 700 degF.
    /// </summary>
    public static readonly MeasureBounds<Temperature> Any = new(
        name: "Temperature",
        fromValue: Fahrenheit,
        displayUnit: "degF",
        min: -40.0,
        max: 700.0);

    /// <summary>
    /// Reservoir temperature envelope: 60 to 450 degF with a typical band of
    /// 100 to 300 degF.
    /// </summary>
    public static readonly MeasureBounds<Temperature> Reservoir = new(
        name: "Reservoir Temperature",
        fromValue: Fahrenheit,
        displayUnit: "degF",
        min: 60.0,
        max: 450.0,
        typicalMin: 100.0,
        typicalMax: 300.0,
        parent: Any);

    public static readonly MeasureBounds<Temperature> AnyRankine = new(
        name: "Temperature",
        fromValue: Rankine,
        displayUnit: "degR",
        min: 420.0,
        max: 1160.0);

    public static readonly MeasureBounds<Temperature> ReservoirRankine = new(
        name: "Reservoir Temperature",
        fromValue: Rankine,
        displayUnit: "degR",
        min: 520.0,
        max: 910.0,
        typicalMin: 560.0,
        typicalMax: 760.0,
        parent: AnyRankine);
}
