/*
 * Pressure limits in psi, where each narrower bound names Any as Wider, so Validate checks 0 to
 * 30,000 psi before its own range. For example, a 30,500 psi reservoir value fails on Any and is
 * reported under the name "Pressure". A 20,000 psi value passes both, and Check warns because it
 * is above the 10,000 psi operational maximum.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Core.Validation;

public static class PressureBounds
{
    private static Func<Pressure, double> Psi => p => p.Psi;

    public static readonly MeasureBounds<Pressure> Any =
        new(nameof(Pressure), Psi, "psi", 0, 30_000);
    public static readonly MeasureBounds<Pressure> Reservoir =
        new("Reservoir Pressure", Psi, "psi", 14.7, 25_000, OperationalMin: 500, OperationalMax: 10_000, Wider: Any);
    public static readonly MeasureBounds<Pressure> BubblePoint =
        new("Bubble Point Pressure", Psi, "psi", 0, 30_000, OperationalMin: 500, OperationalMax: 6_000, Wider: Any);
    public static readonly MeasureBounds<Pressure> Wellhead =
        new("Wellhead Pressure", Psi, "psi", 14.7, 15_000, OperationalMin: 100, OperationalMax: 5_000, Wider: Any);
    /// <summary>
    /// With no operational pair, Check on this bound returns only Ok or Error.
    /// </summary>
    public static readonly MeasureBounds<Pressure> Atmospheric =
        new("Atmospheric Pressure", Psi, "psi", 14.0, 15.5, Wider: Any);
}
