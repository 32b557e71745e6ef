namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Typical bounds for time quantities.
/// Defined in the base unit of <see cref="Measures.ElapsedTime"/>, which is hours ("h").
/// </summary>
public static class TimeBounds
{
    /// <summary>
    /// Physically plausible envelope for any elapsed-time value.
    /// Upper bound corresponds to ~114 years; no typical range is set.
    /// </summary>
    public static readonly ScalarBounds Hours = new(
        name: "Elapsed Time",
        unit: "h",
        min: 0.0, max: 1_000_000.0,
        typicalMin: null, typicalMax: null);

    /// <summary>
    /// Strictly positive variant of <see cref="Hours"/>. Use for interval periods,
    /// run hours, and other durations that must be non-zero.
    /// </summary>
    public static readonly ScalarBounds HoursPositive = new(
        name: "Elapsed Time",
        unit: "h",
        min: 1e-15, max: 1_000_000.0,
        typicalMin: null, typicalMax: null,
        parent: Hours);

    /// <summary>
    /// Test run durations: up to ~14 months of continuous operation.
    /// Typical range covers one hour to about six weeks.
    /// </summary>
    public static readonly ScalarBounds Test = new(
        name: "Test Time",
        unit: "h",
        min: 0.0, max: 10_000.0,
        typicalMin: 1.0, typicalMax: 1000.0,
        parent: Hours);

    /// <summary>
    /// Pumping (on) time inside a single cycle: 0.1 to 1440 minutes (one day max).
    /// Typical range covers 5–240 minutes.
    /// </summary>
    public static readonly ScalarBounds PumpingMinutes = new(
        name: "Pumping Time",
        unit: "min",
        min: 0.1, max: 1440.0,
        typicalMin: 5.0, typicalMax: 240.0);
}
