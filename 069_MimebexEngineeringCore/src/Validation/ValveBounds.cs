namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for gas-lift valve design primitives: port ratio, discharge
/// coefficient, port size, pressures and gas-column gradient.
/// </summary>
public static class ValveBounds
{
    /// <summary>
    /// Port-to-bellows-area ratio (dimensionless). Operational band 6-15%;
    /// accepted range 5-20%.
    /// </summary>
    public static readonly ScalarBounds PortToBellowsRatio = new(
        Name: "Port-to-Bellows Ratio",
        Unit: "-",
        Min: 0.05,
        Max: 0.2,
        OperationalMin: 0.06,
        OperationalMax: 0.15);

    /// <summary>
    /// Valve discharge coefficient c (dimensionless). Accepted range 0.6-0.95;
    /// operational band is 0.8-0.9.
    /// </summary>
    public static readonly ScalarBounds DischargeCoefficient = new(
        Name: "Valve Discharge Coefficient",
        Unit: "-",
        Min: 0.6,
        Max: 0.95,
        OperationalMin: 0.8,
        OperationalMax: 0.9);

    /// <summary>
    /// Gas-lift valve port diameter (inch, bounded 0.125-0.5 in). Operational
    /// band is 0.1875-0.375 in.
    /// </summary>
    public static readonly ScalarBounds PortDiameter = new(
        Name: "Gas-Lift Port Diameter",
        Unit: "in",
        Min: 0.125,
        Max: 0.5,
        OperationalMin: 0.1875,
        OperationalMax: 0.375);

    /// <summary>
    /// Gas-lift valve port area (inch^2, bounded 0.01227-0.1963 in^2 corresponding to
    /// the port diameter range).
    /// </summary>
    public static readonly ScalarBounds PortArea = new(
        Name: "Gas-Lift Port Area",
        Unit: "in2",
        Min: 0.01227,
        Max: 0.1963,
        OperationalMin: 0.02761,
        OperationalMax: 0.1104);

    /// <summary>
    /// Valve dome pressure (psi).
    /// </summary>
    public static readonly ScalarBounds DomePressure = new(
        Name: "Valve Dome Pressure",
        Unit: "psi",
        Min: 14.7,
        Max: 15000.0,
        OperationalMin: 100.0,
        OperationalMax: 5000.0);

    /// <summary>
    /// Valve spread (psi; differential between valve opening and closing pressures).
    /// </summary>
    public static readonly ScalarBounds Spread = new(
        Name: "Valve Spread",
        Unit: "psi",
        Min: 0.0,
        Max: 10000.0,
        OperationalMin: 50.0,
        OperationalMax: 150.0);

    /// <summary>
    /// Gas-column pressure gradient (psi/ft).
    /// </summary>
    public static readonly ScalarBounds GasColumnGradient = new(
        Name: "Gas-Column Gradient",
        Unit: "psi/ft",
        Min: 0.0,
        Max: 0.5,
        OperationalMin: 0.001,
        OperationalMax: 0.05);
}
