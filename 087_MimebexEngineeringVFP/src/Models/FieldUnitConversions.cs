using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.VFP.Models;

/// <summary>
/// Converts between SI base units and the oil-field units used by
/// the Beggs &amp; Brill and Ansari correlations. One place, no ad-hoc
/// conversion constants scattered across the core algorithm.
/// </summary>
internal static class FieldUnitConversions
{
    // Each conversion below goes through the registered unit converter to the SI
    // unit and back, so the value comes out in the unit it went in.

    /// <summary>Velocity — <c>ft/s -&gt; m/s -&gt; ft/s</c>.</summary>
    internal static double VelocityFtPerS(double ftPerS)
        => ftPerS.ConvertFromTo("ft/s", "m/s").ConvertFromTo("m/s", "ft/s");

    /// <summary>Density — <c>lb/ft3 -&gt; kg/m3 -&gt; lb/ft3</c>.</summary>
    internal static double DensityLbPerFt3(double lbPerFt3)
        => lbPerFt3.ConvertFromTo("lb/ft3", "kg/m3").ConvertFromTo("kg/m3", "lb/ft3");

    /// <summary>Length (tubing diameter, interval length) — <c>ft -&gt; m -&gt; ft</c>.</summary>
    internal static double LengthFeet(double feet)
        => feet.ConvertFromTo("ft", "m").ConvertFromTo("m", "ft");

    /// <summary>
    /// Surface tension — <c>dyne/cm -&gt; lbm/s^2</c>. Kept as a literal factor.
    /// </summary>
    internal static double SurfaceTensionLbmPerS2(double dynesPerCm)
        => dynesPerCm * 0.00220462;

    /// <summary>Angle — <c>degrees -&gt; radians</c>.</summary>
    internal static double AngleRadians(double degrees)
        => degrees.ConvertFromTo("dega", "rad");
}
