using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Canonical salinity bounds, evaluated in base unit (weight fraction) and in
/// <c>%</c> so the message can report the value in the display unit a user
/// would recognise.
/// </summary>
public static class SalinityBounds
{
    private static Func<Salinity, double> Percent => s => s.Percent;

    /// <summary>
    /// Physically plausible envelope for any salinity, in percent (weight).
    /// Lower bound of 0 % covers freshwater; upper bound covers saturation
    /// brine limits. The typical band covers the 0 % to 26 % range
    /// commonly seen in produced water and reservoir brine.
    /// </summary>
    public static readonly MeasureBounds<Salinity> Any = new(
        Name: "Salinity",
        Measure: Percent,
        Unit: "%",
        Min: 0.0,
        Max: 35.0,
        OperationalMin: 0.0,
        OperationalMax: 26.0);
}
