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
        Name: "Elapsed Time",
        Unit: "h",
        Min: 0.0, Max: 1_000_000.0,
        OperationalMin: null, OperationalMax: null);

    /// <summary>
    /// Strictly positive variant of <see cref="Hours"/>. Use for interval periods,
    /// run hours, and other durations that must be non-zero.
    /// </summary>
    public static readonly ScalarBounds HoursPositive = new(
        Name: "Elapsed Time",
        Unit: "h",
        Min: 1e-15, Max: 1_000_000.0,
        OperationalMin: null, OperationalMax: null,
        Wider: Hours);

    /// <summary>
    /// Test run durations: up to ~14 months of continuous operation.
    /// Typical range covers one hour to about six weeks.
    /// </summary>
    public static readonly ScalarBounds Test = new(
        Name: "Test Time",
        Unit: "h",
        Min: 0.0, Max: 10_000.0,
        OperationalMin: 1.0, OperationalMax: 1000.0,
        Wider: Hours);

    /// <summary>
    /// Pumping (on) time inside a single cycle: 0.1 to 1440 minutes (one day max).
    /// Typical range covers 5–240 minutes.
    /// </summary>
    public static readonly ScalarBounds PumpingMinutes = new(
        Name: "Pumping Time",
        Unit: "min",
        Min: 0.1, Max: 1440.0,
        OperationalMin: 5.0, OperationalMax: 240.0);
}
