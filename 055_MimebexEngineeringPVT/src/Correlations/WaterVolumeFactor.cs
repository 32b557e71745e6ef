using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Water formation volume factor using McCain correlation (Eq. 20.8).
/// </summary>
public static class WaterVolumeFactor
{
    /// <summary>
    /// Gets the water FVF by McCain.
    /// </summary>
    /// <param name="P">Pressure. Units: psi.</param>
    /// <param name="T">Temperature. Units: °F.</param>
    /// <returns>Water formation volume factor [bbl/STB].</returns>
    /// <example>
    /// <code>
    /// var pressure = new Pressure(3000);
    /// var temperature = new Temperature(180);
    /// var bw = WaterVolumeFactor.ByMcCain(pressure, temperature);
    /// Console.WriteLine(bw.BblPerStb);  // ~1.05
    /// </code>
    /// </example>
    public static VolumeFactor ByMcCain(Pressure P, Temperature T)
    {
        PressureBounds.Any.Validate(P, nameof(P));
        TemperatureBounds.Any.Validate(T, nameof(T));

        // From Chapter 19 Reservoir Fluid Properties:
        // FVF of Water, Bbl/STB - McCain et all [eq 19.39]
        var dVwt = -0.010001 + 1.33391e-4 * T.DegF + 5.50654e-7 * T.DegF * T.DegF;
        // Every term is negative for positive P and T, so pressure only contracts the volume.
        var dVwp = -1.95301e-9 * P.Psi * T.DegF - 1.72834e-13 * P.Psi * P.Psi * T.DegF -
            3.58922e-7 * P.Psi - 2.25341e-10 * P.Psi * P.Psi;

        // Thermal expansion and pressure contraction multiply. At 3000 psi and 180 °F this gives
        // (1 + 0.03185)·(1 − 0.00444) ≈ 1.027.
        var result = (1.0 + dVwt) * (1.0 + dVwp);
        FvfBounds.Water.Validate(result, nameof(result));
        return VolumeFactor.FromBblPerStb(result);
    }
}
