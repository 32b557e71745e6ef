namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for flow assurance primitives: CO2 corrosion (NORSOK M-506 /
/// de Waard-Milliams), gas hydrate prediction and inhibition (Hammerschmidt),
/// and the API 14E C-factor / erosional velocity bracket.
/// </summary>
public static class FaBounds
{
    /// <summary>
    /// CO2 partial pressure P_CO2 (psi). Sub-1.45 psi is near-zero corrosion;
    /// 600 psi+ band covers CO2 EOR tubing.
    /// </summary>
    public static readonly ScalarBounds Co2PartialPressure = new(
        Name: "CO2 Partial Pressure",
        Unit: "psi",
        Min: 0.01,
        Max: 2000.0,
        OperationalMin: 1.45,
        OperationalMax: 145.0);

    /// <summary>
    /// Partial pressure range the de Waard-Milliams correlation is calibrated to
    /// (0.1-10 bar). Outside it the log-log interpolation extrapolates silently.
    /// </summary>
    public static readonly ScalarBounds DeWaardPartialPressure = new(
        Name: "de Waard CO2 Partial Pressure",
        Unit: "psi",
        Min: 1.45,
        Max: 145.0,
        OperationalMin: 1.45,
        OperationalMax: 145.0,
        Wider: Co2PartialPressure);

    /// <summary>
    /// de Waard-Milliams temperature (F). Below 68 F is brine-ambient domain;
    /// above 176 F corrosion rate begins to drop with temperature.
    /// </summary>
    public static readonly ScalarBounds DeWaardTemperature = new(
        Name: "de Waard Temperature",
        Unit: "degF",
        Min: 68.0,
        Max: 176.0,
        OperationalMin: 80.0,
        OperationalMax: 160.0);

    /// <summary>
    /// CO2 corrosion rate (mm/yr). Operational rates stay at or below 10 mm/yr.
    /// </summary>
    public static readonly ScalarBounds CorrosionRate = new(
        Name: "CO2 Corrosion Rate",
        Unit: "mm/yr",
        Min: 0.0,
        Max: 150.0,
        OperationalMin: 0.001,
        OperationalMax: 10.0);

    /// <summary>
    /// CO2 mole fraction. Operational band is 0.5% to 15%.
    /// </summary>
    public static readonly ScalarBounds Co2MoleFraction = new(
        Name: "CO2 Mole Fraction",
        Unit: "fraction",
        Min: 0.0001,
        Max: 1.0,
        OperationalMin: 0.005,
        OperationalMax: 0.15);

    /// <summary>
    /// Inhibitor concentration by wt% in the aqueous phase. Below 5% the constant
    /// reverts to the uninhibited Hammerschmidt form; above 30% the constant is
    /// aggregating non-ideally and the linear approximation breaks down.
    /// </summary>
    public static readonly ScalarBounds InhibitorConcentration = new(
        Name: "Inhibitor Concentration",
        Unit: "%",
        Min: 0.0,
        Max: 60.0,
        OperationalMin: 5.0,
        OperationalMax: 30.0);

    /// <summary>
    /// Inhibitor efficiency. Field deployment observed efficiencies range 70-95%.
    /// </summary>
    public static readonly ScalarBounds InhibitorEfficiency = new(
        Name: "Inhibitor Efficiency",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0,
        OperationalMin: 0.70,
        OperationalMax: 0.95);

    /// <summary>
    /// Design life range (years). Projections typically use 10-30 years.
    /// </summary>
    public static readonly ScalarBounds DesignLife = new(
        Name: "Design Life",
        Unit: "a",
        Min: 1.0,
        Max: 50.0,
        OperationalMin: 10.0,
        OperationalMax: 30.0);

    /// <summary>
    /// Hydrate operating safety margin (deltaF). Operational band is 5-10 deltaF.
    /// </summary>
    public static readonly ScalarBounds SafetyMargin = new(
        Name: "Hydrate Safety Margin",
        Unit: "deltaF",
        Min: 0.0,
        Max: 20.0,
        OperationalMin: 5.0,
        OperationalMax: 10.0);

    /// <summary>
    /// Gas void fraction.
    /// </summary>
    public static readonly ScalarBounds GasVoidFraction = new(
        Name: "Gas Void Fraction",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0,
        OperationalMin: 0.30,
        OperationalMax: 0.90);

    /// <summary>
    /// API 14E C factor for single-phase or decreasing 2-phase service.
    /// </summary>
    public static readonly ScalarBounds CFactor = new(
        Name: "API 14E C Factor",
        Unit: "-",
        Min: 50.0,
        Max: 150.0,
        OperationalMin: 100.0,
        OperationalMax: 150.0);

    /// <summary>
    /// Mixture density (lb/ft3).
    /// </summary>
    public static readonly ScalarBounds MixtureDensity = new(
        Name: "Mixture Density",
        Unit: "lb/ft3",
        Min: 0.001,
        Max: 80.0,
        OperationalMin: 2.0,
        OperationalMax: 65.0);

    /// <summary>
    /// In-situ volumetric rate Q (ft3/s).
    /// </summary>
    public static readonly ScalarBounds VolumetricRate = new(
        Name: "In-Situ Volumetric Rate",
        Unit: "ft3/s",
        Min: 0.0,
        Max: 200.0,
        OperationalMin: 0.1,
        OperationalMax: 20.0);
}
