namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for formation volume factors (reservoir-to-surface volume ratios).
/// </summary>
public static class FvfBounds
{
    /// <summary>
    /// Oil FVF Bo. Typical 1.05 to 1.5 for live oils; heavy oil and gas-shrink zones can go
    /// above 2; undersaturated oil above bubble point approaches 2.5.
    /// </summary>
    public static readonly ScalarBounds Oil = new(
        Name: "Oil FVF",
        Unit: "rb/STB",
        Min: 1.0,
        Max: 4.0,
        OperationalMin: 1.02,
        OperationalMax: 2.0);

    /// <summary>
    /// Gas FVF Bg. Reservoir gas expands several orders of magnitude from standard;
    /// typical 0.001 to 0.1 rcf/scf; shallow gas can exceed 0.1.
    /// </summary>
    public static readonly ScalarBounds Gas = new(
        Name: "Gas FVF",
        Unit: "rcf/scf",
        Min: 0.00004,
        Max: 2.5,
        OperationalMin: 0.001,
        OperationalMax: 0.1);

    /// <summary>
    /// Water FVF Bw. Above 1 due to compressibility and dissolved gas.
    /// </summary>
    public static readonly ScalarBounds Water = new(
        Name: "Water FVF",
        Unit: "rb/STB",
        Min: 0.9,
        Max: 1.2,
        OperationalMin: 1.0,
        OperationalMax: 1.05);
}
