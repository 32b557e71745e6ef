namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for phase compressibilities (c_o, c_g, c_w, c_r). Field units are 1/psi.
/// </summary>
public static class CompressibilityBounds
{
    /// <summary>
    /// Any plausible reservoir compressibility. Dry gas at moderate pressure is near 1e-5;
    /// near critical point compressibility diverges; CO2 above critical in supercritical
    /// range can exceed 0.1 1/psi.
    /// </summary>
    public static readonly ScalarBounds Any = new(
        Name: "Compressibility",
        Unit: "1/psi",
        Min: 1e-7,
        Max: 0.2,
        OperationalMin: 1e-6,
        OperationalMax: 1e-4);

    /// <summary>
    /// Live oil compressibility c_o. Typical 10e-6 to 60e-6 1/psi; undersaturated oil at
    /// pressures below bubble point can dip to 1e-6 1/psi.
    /// </summary>
    public static readonly ScalarBounds Oil = new(
        Name: "Oil Compressibility",
        Unit: "1/psi",
        Min: 1e-6,
        Max: 1e-4,
        OperationalMin: 5e-6,
        OperationalMax: 5e-5,
        Wider: Any);

    /// <summary>
    /// Water compressibility c_w. Fresh water near 3e-6 1/psi; saline brines near 3.5e-6 1/psi;
    /// drilling mud up to 20e-6 1/psi.
    /// </summary>
    public static readonly ScalarBounds Water = new(
        Name: "Water Compressibility",
        Unit: "1/psi",
        Min: 2e-6,
        Max: 2e-5,
        OperationalMin: 2e-6,
        OperationalMax: 5e-6,
        Wider: Any);

    /// <summary>
    /// Rock compressibility c_r. Consolidated sandstone near 3-5 microsip; unconsolidated
    /// up to 25 microsip.
    /// </summary>
    public static readonly ScalarBounds Rock = new(
        Name: "Rock Compressibility",
        Unit: "1/psi",
        Min: 1e-7,
        Max: 5e-5,
        OperationalMin: 1e-6,
        OperationalMax: 1e-5,
        Wider: Any);
}
