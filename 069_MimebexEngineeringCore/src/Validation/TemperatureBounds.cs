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
        Name: "Temperature",
        Measure: Fahrenheit,
        Unit: "degF",
        Min: -40.0,
        Max: 700.0);

    /// <summary>
    /// Reservoir temperature envelope: 60 to 450 degF with a typical band of
    /// 100 to 300 degF.
    /// </summary>
    public static readonly MeasureBounds<Temperature> Reservoir = new(
        Name: "Reservoir Temperature",
        Measure: Fahrenheit,
        Unit: "degF",
        Min: 60.0,
        Max: 450.0,
        OperationalMin: 100.0,
        OperationalMax: 300.0,
        Wider: Any);

    public static readonly MeasureBounds<Temperature> AnyRankine = new(
        Name: "Temperature",
        Measure: Rankine,
        Unit: "degR",
        Min: 420.0,
        Max: 1160.0);

    public static readonly MeasureBounds<Temperature> ReservoirRankine = new(
        Name: "Reservoir Temperature",
        Measure: Rankine,
        Unit: "degR",
        Min: 520.0,
        Max: 910.0,
        OperationalMin: 560.0,
        OperationalMax: 760.0,
        Wider: AnyRankine);
}
