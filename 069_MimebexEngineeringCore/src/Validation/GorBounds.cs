namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for gas-to-oil ratio inputs to black-oil correlations.
/// </summary>
public static class GorBounds
{
    /// <summary>
    /// Solution gas-oil ratio Rs. Heavy oils can be below 50 SCF/STB; light oils near
    /// 1500; gas-condensate reservoirs exceed that but are outside black-oil range.
    /// </summary>
    public static readonly ScalarBounds Solution = new(
        Name: "Solution GOR",
        Unit: "SCF/STB",
        Min: 0.0,
        Max: 5000.0,
        OperationalMin: 50.0,
        OperationalMax: 1500.0);

    /// <summary>
    /// Producing gas-oil ratio GOR. High-GOR horizontals can exceed 10000 SCF/STB.
    /// </summary>
    public static readonly ScalarBounds Producing = new(
        Name: "Producing GOR",
        Unit: "SCF/STB",
        Min: 0.0,
        Max: 100000.0,
        OperationalMin: 100.0,
        OperationalMax: 20000.0);
}
