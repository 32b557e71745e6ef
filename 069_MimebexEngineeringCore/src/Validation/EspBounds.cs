namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for electric submersible pump design primitives.
/// </summary>
public static class EspBounds
{
    /// <summary>
    /// ESP Water Specific Gravity ratio (dimensionless).
    /// </summary>
    public static readonly ScalarBounds WaterSpecificGravity = new(
        Name: "ESP Water Specific Gravity",
        Unit: "water=1",
        Min: 1.0,
        Max: 1.15,
        OperationalMin: 1.02,
        OperationalMax: 1.10);

    /// <summary>
    /// Water Cut ratio (dimensionless).
    /// </summary>
    public static readonly ScalarBounds WaterCut = new(
        Name: "Water Cut",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0,
        OperationalMin: 0.0,
        OperationalMax: 0.90);

    /// <summary>
    /// ESP Void Fraction ratio (dimensionless).
    /// </summary>
    public static readonly ScalarBounds VoidFraction = new(
        Name: "ESP Void Fraction",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0,
        OperationalMin: 0.05,
        OperationalMax: 0.50);

    /// <summary>
    /// ESP Kinematic Viscosity (cSt).
    /// </summary>
    public static readonly ScalarBounds KinematicViscosity = new(
        Name: "ESP Kinematic Viscosity",
        Unit: "cSt",
        Min: 0.05,
        Max: 1.0e7,
        OperationalMin: 4.0,
        OperationalMax: 3000.0);

    /// <summary>
    /// Head Per Stage (ft).
    /// </summary>
    public static readonly ScalarBounds HeadPerStage = new(
        Name: "Head Per Stage",
        Unit: "ft",
        Min: 10.0,
        Max: 80.0,
        OperationalMin: 30.0,
        OperationalMax: 60.0);

    /// <summary>
    /// ESP Pump Efficiency ratio (dimensionless).
    /// </summary>
    public static readonly ScalarBounds PumpEfficiency = new(
        Name: "ESP Pump Efficiency",
        Unit: "fraction",
        Min: 0.30,
        Max: 0.80,
        OperationalMin: 0.50,
        OperationalMax: 0.70);

    /// <summary>
    /// ESP Motor Efficiency ratio (dimensionless).
    /// </summary>
    public static readonly ScalarBounds MotorEfficiency = new(
        Name: "ESP Motor Efficiency",
        Unit: "fraction",
        Min: 0.80,
        Max: 0.92,
        OperationalMin: 0.85,
        OperationalMax: 0.90);

    /// <summary>
    /// ESP Power Factor ratio (dimensionless).
    /// </summary>
    public static readonly ScalarBounds PowerFactor = new(
        Name: "ESP Power Factor",
        Unit: "fraction",
        Min: 0.80,
        Max: 0.90,
        OperationalMin: 0.82,
        OperationalMax: 0.88);

    /// <summary>
    /// ESP Load Fraction ratio (dimensionless).
    /// </summary>
    public static readonly ScalarBounds LoadFraction = new(
        Name: "ESP Load Fraction",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.2,
        OperationalMin: 0.70,
        OperationalMax: 0.95);

    /// <summary>
    /// ESP Motor OD (in).
    /// </summary>
    public static readonly ScalarBounds MotorOd = new(
        Name: "ESP Motor OD",
        Unit: "in",
        Min: 3.75,
        Max: 7.38,
        OperationalMin: 4.0,
        OperationalMax: 5.62);

    /// <summary>
    /// ESP Casing ID (in).
    /// </summary>
    public static readonly ScalarBounds CasingId = new(
        Name: "ESP Casing ID",
        Unit: "in",
        Min: 4.0,
        Max: 9.0,
        OperationalMin: 4.95,
        OperationalMax: 6.37);

    /// <summary>
    /// Friction Head (ft).
    /// </summary>
    public static readonly ScalarBounds FrictionHead = new(
        Name: "ESP Friction Head",
        Unit: "ft",
        Min: 0.0,
        Max: 2000.0,
        OperationalMin: 50.0,
        OperationalMax: 500.0);

    /// <summary>
    /// Stage Count 1..400 dimensionless.
    /// </summary>
    public static readonly ScalarBounds StageCount = new(
        Name: "ESP Stage Count",
        Unit: "-",
        Min: 1.0,
        Max: 400.0,
        OperationalMin: 20.0,
        OperationalMax: 200.0);

    /// <summary>
    /// Water-basis head (ft).
    /// </summary>
    public static readonly ScalarBounds HiWaterHead = new(
        Name: "HI Water-Basis Head",
        Unit: "ft",
        Min: 10.0,
        Max: 200.0,
        OperationalMin: 30.0,
        OperationalMax: 80.0);

    /// <summary>
    /// Intake pressure (psi).
    /// </summary>
    public static readonly ScalarBounds PumpIntakePressure = new(
        Name: "Pump Intake Pressure",
        Unit: "psi",
        Min: 0.0,
        Max: 30000.0,
        OperationalMin: 100.0,
        OperationalMax: 3000.0);

    /// <summary>
    /// Total Dynamic Head (ft).
    /// </summary>
    public static readonly ScalarBounds TotalDynamicHead = new(
        Name: "Total Dynamic Head",
        Unit: "ft",
        Min: 0.0,
        Max: 1.0e6,
        OperationalMin: 1000.0,
        OperationalMax: 15000.0);

    /// <summary>
    /// Drive frequency (Hz).
    /// </summary>
    public static readonly ScalarBounds Frequency = new(
        Name: "ESP Drive Frequency",
        Unit: "Hz",
        Min: 20.0,
        Max: 70.0,
        OperationalMin: 40.0,
        OperationalMax: 60.0);

    /// <summary>
    /// Operating-range efficiency fraction (dimensionless).
    /// </summary>
    public static readonly ScalarBounds OperatingRangeEfficiencyFraction = new(
        Name: "Operating-Range Efficiency Fraction",
        Unit: "fraction",
        Min: 0.50,
        Max: 0.95,
        OperationalMin: 0.70,
        OperationalMax: 0.85);
}
