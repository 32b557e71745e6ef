namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for Arps decline curve analysis.
/// </summary>
public static class DeclineBounds
{
    // Smallest positive value accepted where zero is excluded.
    private const double Epsilon = 1e-15;

    /// <summary>
    /// Elapsed time since start; zero is allowed.
    /// </summary>
    public static readonly ScalarBounds Time = new(
        Name: "Time",
        Unit: "time",
        Min: 0.0,
        Max: double.MaxValue,
        OperationalMin: 1.0,
        OperationalMax: 10000.0);

    /// <summary>
    /// Elapsed time since start, strictly greater than zero. Used for interval lengths,
    /// which must be positive.
    /// </summary>
    public static readonly ScalarBounds TimePositive = Time with
    {
        Min = Epsilon,
        Parent = Time,
    };

    /// <summary>
    /// Instantaneous nominal decline rate. Yearly decline below roughly 1% per year or
    /// above 50% per year is rare in operator practice but the math still holds outside
    /// those limits, so both bounds are operational.
    /// </summary>
    public static readonly ScalarBounds DeclineRate = new(
        Name: "Decline Rate",
        Unit: "1/time",
        Min: 0.0,
        Max: 100.0,
        OperationalMin: 1e-4,
        OperationalMax: 1.0);

    /// <summary>
    /// Arps b-factor across the full operating range. Shale reservoirs imply b is
    /// greater than 1 but less than 2, with an upper bound near 2.
    /// </summary>
    public static readonly ScalarBounds ArpsB = new(
        Name: "Arps b-factor",
        Unit: "dimensionless",
        Min: 0.0,
        Max: 10.0,
        OperationalMin: 0.0,
        OperationalMax: 2.0);

    /// <summary>
    /// Arps b-factor strictly below 10.
    /// </summary>
    public static readonly ScalarBounds ArpsBLessThan10 = new(
        Name: "Arps b-factor",
        Unit: "dimensionless",
        Min: 0.0,
        Max: 9.999999999999998,
        OperationalMin: 0.0,
        OperationalMax: 2.0,
        Wider: ArpsB);

    /// <summary>
    /// Acceptable decline exponent for modified hyperbolic curves.
    /// </summary>
    public static readonly ScalarBounds Exponent = new(
        Name: "Decline Exponent",
        Unit: "dimensionless",
        Min: 0.0,
        Max: 10.0,
        OperationalMin: 0.0,
        OperationalMax: 2.0);

    /// <summary>
    /// Volume per unit time (BOPD, MCFD, BOEPD, GPM, etc.).
    /// </summary>
    public static readonly ScalarBounds Rate = new(
        Name: "Rate",
        Unit: "volume/time",
        Min: 0.0,
        Max: double.MaxValue,
        OperationalMin: 1.0,
        OperationalMax: 100000.0);

    /// <summary>
    /// Economic limit rate, in the same volume/time as rates.
    /// </summary>
    public static readonly ScalarBounds EconomicLimit = new(
        Name: "Economic Limit",
        Unit: "volume/time",
        Min: 0.0,
        Max: double.MaxValue,
        OperationalMin: 1.0,
        OperationalMax: 1000.0,
        Wider: Rate);

    /// <summary>
    /// Cumulative volume; volume bank follows the input rate config.
    /// </summary>
    public static readonly ScalarBounds Volume = new(
        Name: "Volume",
        Unit: "volume",
        Min: 0.0,
        Max: double.MaxValue,
        OperationalMin: 1000.0,
        OperationalMax: 1e8);

    /// <summary>
    /// Volume strictly greater than zero. Used for interval volumes, which must be positive.
    /// </summary>
    public static readonly ScalarBounds VolumePositive = Volume with
    {
        Min = Epsilon,
        Parent = Volume,
    };

    /// <summary>
    /// Ratio such as GOR (volume / volume). Zero represents a dry stream (e.g. oil-only).
    /// </summary>
    public static readonly ScalarBounds ProducedRatio = new(
        Name: "Produced Ratio",
        Unit: "volume/volume",
        Min: 0.0,
        Max: double.MaxValue,
        OperationalMin: 1e-3,
        OperationalMax: 1e5);

    /// <summary>
    /// Ratio-derivative exponent: dimensionless mixing parameter in
    /// q_mixed = q_a + R*q_b/(C + q_b)^k.
    /// </summary>
    public static readonly ScalarBounds RatioExponent = new(
        Name: "Ratio Exponent",
        Unit: "dimensionless",
        Min: -10.0,
        Max: 10.0,
        OperationalMin: -1.0,
        OperationalMax: 1.0);

    /// <summary>
    /// Unit price for a product stream priced per unit volume. Currency is implicit
    /// (derived from upstream config); the bound is money/volume.
    /// </summary>
    public static readonly ScalarBounds UnitPrice = new(
        Name: "Unit Price",
        Unit: "money/volume",
        Min: 0.0,
        Max: double.MaxValue,
        OperationalMin: 1.0,
        OperationalMax: 200.0);

    /// <summary>
    /// Unit cost per unit volume. Non-negative by definition; currency implicit.
    /// </summary>
    public static readonly ScalarBounds UnitCost = new(
        Name: "Unit Cost",
        Unit: "money/volume",
        Min: 0.0,
        Max: double.MaxValue,
        OperationalMin: 0.1,
        OperationalMax: 50.0);

    /// <summary>
    /// Periodic (per-time) cost charge. Unit per convention.
    /// </summary>
    public static readonly ScalarBounds PeriodicCost = new(
        Name: "Periodic Cost",
        Unit: "money/time",
        Min: 0.0,
        Max: double.MaxValue,
        OperationalMin: 10.0,
        OperationalMax: 100000.0);

    /// <summary>
    /// Royalty / working interest / taxes / variable production expense as a fraction of
    /// gross product revenue. Severance tax stacks of 40% total are rare.
    /// </summary>
    public static readonly ScalarBounds RevenueDeduction = new(
        Name: "Revenue Deduction",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0,
        OperationalMin: 0.0,
        OperationalMax: 0.4);
}
