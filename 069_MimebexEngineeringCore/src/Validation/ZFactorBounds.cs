namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for gas compressibility Z-factors.
/// </summary>
public static class ZFactorBounds
{
    /// <summary>
    /// Operational gas Z-factor. Z near 1 at moderate pressures; typical 0.3 to 1.2 over
    /// reservoir envelopes; supercritical breakover can push above 2.
    /// </summary>
    public static readonly ScalarBounds Gas = new(
        Name: "Gas Z-Factor",
        Unit: "-",
        Min: 0.1,
        Max: 5.0,
        OperationalMin: 0.7,
        OperationalMax: 1.1);
}
