namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Typical bounds for rod-pump equipment inputs (API geometry, fluid, load).
/// Defined in the unit each property will store internally.
/// </summary>
public static class RodPumpBounds
{
    public static readonly ScalarBounds StrokeLength = new(
        name: "Rod-Pump Stroke Length",
        unit: "in",
        min: 24.0, max: 240.0,
        typicalMin: 54.0, typicalMax: 120.0);

    public static readonly ScalarBounds PumpingSpeed = new(
        name: "Pumping Speed",
        unit: "1/min",
        min: 2.0, max: 20.0,
        typicalMin: 5.0, typicalMax: 12.0);

    public static readonly ScalarBounds RodDiameter = new(
        name: "Sucker-Rod Diameter",
        unit: "in",
        min: 0.5, max: 1.125,
        typicalMin: 0.625, typicalMax: 1.0);

    public static readonly ScalarBounds PlungerDiameter = new(
        name: "Plunger Diameter",
        unit: "in",
        min: 1.0625, max: 4.75,
        typicalMin: 1.25, typicalMax: 2.25);

    public static readonly ScalarBounds Fillage = new(
        name: "Pump Fillage",
        unit: "fraction",
        min: 0.0, max: 1.0,
        typicalMin: 0.5, typicalMax: 0.95);

    public static readonly ScalarBounds StaticFluidGradient = new(
        name: "Static Fluid Gradient",
        unit: "psi/ft",
        min: 0.25, max: 0.50,
        typicalMin: 0.30, typicalMax: 0.45);

    public static readonly ScalarBounds FactorF1OverSkr = new(
        name: "API RP 11L F1/Skr",
        unit: "-",
        min: 0.0, max: 1.00,
        typicalMin: 0.20, typicalMax: 0.50);

    public static readonly ScalarBounds FactorF2OverSkr = new(
        name: "API RP 11L F2/Skr",
        unit: "-",
        min: 0.0, max: 0.60,
        typicalMin: 0.10, typicalMax: 0.40);

    public static readonly ScalarBounds SkrLoad = new(
        name: "API RP 11L Skr",
        unit: "lbf",
        min: 0.0, max: 80_000,
        typicalMin: 5_000, typicalMax: 25_000);

    public static readonly ScalarBounds FluidLevel = new(
        name: "Fluid Level Above Pump",
        unit: "ft",
        min: 0.0, max: 100000,
        typicalMin: 0.0, typicalMax: 8000);

    public static readonly ScalarBounds TubingStretch = new(
        name: "Tubing Stretch",
        unit: "in",
        min: 0.0, max: 10,
        typicalMin: 0.0, typicalMax: 5);

    public static readonly ScalarBounds RodLoad = new(
        name: "Rod Load",
        unit: "lbf",
        min: 0.0, max: 80_000,
        typicalMin: 2_000, typicalMax: 25_000);

    public static readonly ScalarBounds RodStress = new(
        name: "Rod Stress",
        unit: "psi",
        min: 0.0, max: 50_000,
        typicalMin: 5_000, typicalMax: 35_000);

    public static readonly ScalarBounds GearboxTorque = new(
        name: "Gearbox Torque",
        unit: "lbf.in",
        min: 0.0, max: 1_000_000,
        typicalMin: 10_000, typicalMax: 300_000);
}
