using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for Kay's mixing-rule pseudo-critical properties (P'c, T'c).
/// </summary>
public static class PseudoCriticalBounds
{
    /// <summary>
    /// Pseudo-critical pressure P'c. Pure CO2 at 1070 psia; high-CO2 zones approach 2000 psia.
    /// </summary>
    public static readonly MeasureBounds<Pressure> Pressure = new(
        Name: "Pseudo-critical Pressure",
        Measure: p => p.Psi,
        Unit: "psi",
        Min: 0.0,
        Max: 2000.0);

    /// <summary>
    /// Pseudo-critical pressure P'c strictly greater than zero. Used by ppr inverses
    /// that divide by the critical pressure.
    /// </summary>
    public static readonly MeasureBounds<Pressure> PressurePositive = Pressure with
    {
        Min = 1e-15,
        Parent = Pressure,
    };

    /// <summary>
    /// Pseudo-critical temperature T'c. Pure CO2 at 547 R; methane at 343 R.
    /// </summary>
    public static readonly MeasureBounds<Temperature> Temperature = new(
        Name: "Pseudo-critical Temperature",
        Measure: t => t.DegR,
        Unit: "degR",
        Min: 0.0,
        Max: 2000.0);
}
