/*
 * Holds fixed ScalarBounds for rod-pump inputs: geometry, speed, fluid, ratios, loads, stress and
 * torque. Each is stated in the unit named by Unit, and none has a parent. ScalarBounds compares
 * raw doubles, so a caller must convert a value to that unit before calling Validate or Check. A
 * value inside [Min, Max] but outside the typical band passes Validate and draws a warning from
 * Check.
 */
namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Typical bounds for rod-pump equipment inputs (API geometry, fluid, load).
/// Defined in the unit each property will store internally.
/// </summary>
public static class RodPumpBounds
{
    /// <summary>
    /// For example, 30 in passes Validate because it lies within 24–240. Check returns a warning
    /// because 30 is below the typical 54.
    /// </summary>
    public static readonly ScalarBounds StrokeLength = new(
        Name: "Rod-Pump Stroke Length",
        Unit: "in",
        Min: 24.0, Max: 240.0,
        OperationalMin: 54.0, OperationalMax: 120.0);

    /// <summary>
    /// The unit is strokes per minute; 2 and 20 are inclusive hard limits.
    /// </summary>
    public static readonly ScalarBounds PumpingSpeed = new(
        Name: "Pumping Speed",
        Unit: "1/min",
        Min: 2.0, Max: 20.0,
        OperationalMin: 5.0, OperationalMax: 12.0);

    public static readonly ScalarBounds RodDiameter = new(
        Name: "Sucker-Rod Diameter",
        Unit: "in",
        Min: 0.5, Max: 1.125,
        OperationalMin: 0.625, OperationalMax: 1.0);

    public static readonly ScalarBounds PlungerDiameter = new(
        Name: "Plunger Diameter",
        Unit: "in",
        Min: 1.0625, Max: 4.75,
        OperationalMin: 1.25, OperationalMax: 2.25);

    /// <summary>
    /// A full pump at 1.0 is accepted by Validate, but Check warns because 1.0 exceeds the typical
    /// maximum of 0.95.
    /// </summary>
    public static readonly ScalarBounds Fillage = new(
        Name: "Pump Fillage",
        Unit: "fraction",
        Min: 0.0, Max: 1.0,
        OperationalMin: 0.5, OperationalMax: 0.95);

    public static readonly ScalarBounds StaticFluidGradient = new(
        Name: "Static Fluid Gradient",
        Unit: "psi/ft",
        Min: 0.25, Max: 0.50,
        OperationalMin: 0.30, OperationalMax: 0.45);

    /// <summary>
    /// These are ratios with no unit. Both F1 and F2 bounds allow 0 as a hard minimum, but Check
    /// warns for anything under their typical floors.
    /// </summary>
    public static readonly ScalarBounds FactorF1OverSkr = new(
        Name: "API RP 11L F1/Skr",
        Unit: "-",
        Min: 0.0, Max: 1.00,
        OperationalMin: 0.20, OperationalMax: 0.50);

    public static readonly ScalarBounds FactorF2OverSkr = new(
        Name: "API RP 11L F2/Skr",
        Unit: "-",
        Min: 0.0, Max: 0.60,
        OperationalMin: 0.10, OperationalMax: 0.40);

    public static readonly ScalarBounds SkrLoad = new(
        Name: "API RP 11L Skr",
        Unit: "lbf",
        Min: 0.0, Max: 80_000,
        OperationalMin: 5_000, OperationalMax: 25_000);

    /// <summary>
    /// OperationalMin equals Min (0 ft), so a zero fluid level counts as typical. Only levels above
    /// 8000 ft produce a warning.
    /// </summary>
    public static readonly ScalarBounds FluidLevel = new(
        Name: "Fluid Level Above Pump",
        Unit: "ft",
        Min: 0.0, Max: 100000,
        OperationalMin: 0.0, OperationalMax: 8000);

    /// <summary>
    /// A stretch of 0 in counts as typical, and values above 5 in up to 10 in produce warnings.
    /// </summary>
    public static readonly ScalarBounds TubingStretch = new(
        Name: "Tubing Stretch",
        Unit: "in",
        Min: 0.0, Max: 10,
        OperationalMin: 0.0, OperationalMax: 5);

    public static readonly ScalarBounds RodLoad = new(
        Name: "Rod Load",
        Unit: "lbf",
        Min: 0.0, Max: 80_000,
        OperationalMin: 2_000, OperationalMax: 25_000);

    public static readonly ScalarBounds RodStress = new(
        Name: "Rod Stress",
        Unit: "psi",
        Min: 0.0, Max: 50_000,
        OperationalMin: 5_000, OperationalMax: 35_000);

    /// <summary>
    /// Torque is compared in lbf.in, so a value in lbf.ft must be multiplied by 12 first.
    /// </summary>
    public static readonly ScalarBounds GearboxTorque = new(
        Name: "Gearbox Torque",
        Unit: "lbf.in",
        Min: 0.0, Max: 1_000_000,
        OperationalMin: 10_000, OperationalMax: 300_000);
}
