namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for gravity-style ratios (API oil gravity, gas specific gravity).
/// Values outside these ranges may still be legitimate physics; only the operational
/// sub-range is guaranteed by the calibrators.
/// </summary>
public static class GravityBounds
{
    /// <summary>
    /// API oil gravity in degrees. Heavy bitumen sits below 10 API and light condensate
    /// above 50 API; operational clip caps the range for calibration stability.
    /// </summary>
    public static readonly ScalarBounds Api = new(
        Name: "API Gravity",
        Unit: "dAPI",
        Min: 5.0,
        Max: 70.0,
        OperationalMin: 20.0,
        OperationalMax: 45.0);

    /// <summary>
    /// Gas specific gravity relative to air. Natural gas generally 0.55 to 0.9; condensate
    /// rich gas up to roughly 1.5; CO2 stripped streams approach 1.5 to 1.8.
    /// </summary>
    public static readonly ScalarBounds Gas = new(
        Name: "Gas Gravity",
        Unit: "air=1",
        Min: 0.5,
        Max: 1.8,
        OperationalMin: 0.6,
        OperationalMax: 0.9);

    /// <summary>
    /// Oil specific gravity relative to water near standard conditions. Typical 0.75 to 0.92;
    /// heavy bitumen up to roughly 1.0.
    /// </summary>
    public static readonly ScalarBounds Oil = new(
        Name: "Oil Gravity",
        Unit: "water=1",
        Min: 0.7,
        Max: 1.1,
        OperationalMin: 0.8,
        OperationalMax: 0.95);

    /// <summary>
    /// Proppant specific gravity (ASTM F1572): quartz sand 2.65, 20/40 resin-coated
    /// Wisconsin sand 2.55, bauxite 3.6, intermediate 3.2, ceramic 3.0, KCl-coated
    /// ceramic 3.03. Lightweight polymer is below 2; non-standard synthetic
    /// composites can reach 4.1.
    /// </summary>
    public static readonly ScalarBounds Proppant = new(
        Name: "Proppant Specific Gravity",
        Unit: "water=1",
        Min: 1.0,
        Max: 4.2,
        OperationalMin: 2.2,
        OperationalMax: 3.7);

    /// <summary>
    /// Frac/completion fluid specific gravity (water at 1.0; slickwater 1.05-1.15;
    /// linear gels 1.2).
    /// </summary>
    public static readonly ScalarBounds FracFluid = new(
        Name: "Frac Fluid Specific Gravity",
        Unit: "water=1",
        Min: 0.7,
        Max: 1.4,
        OperationalMin: 0.85,
        OperationalMax: 1.15);
}
