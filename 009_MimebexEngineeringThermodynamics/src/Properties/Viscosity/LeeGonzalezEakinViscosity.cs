using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Properties.Viscosity;

/// <summary>
/// Lee-Gonzalez-Eakin (1966) natural-gas viscosity correlation. Uses <c>°R</c> and
/// <c>g/cm³</c> internally — the inputs are converted, then the result is converted
/// back to Pa·s (SI).
/// </summary>
public sealed class LeeGonzalezEakinViscosity() : IViscosityModel
{
    public string Name => "Lee-Gonzalez-Eakin";

    public double Calculate(
        double T, double P, double[] z, Component[] components,
        double molarDensity)
    {
        var n = z.Length;
        double mwMix = 0;
        for (int i = 0; i < n; i++)
            mwMix += z[i] * components[i].Mw * 1000;

        // Convert K → °R (×1.8); density mol/m³ → g/cm³ via mw in g/mol and 1e6 cm³/m³
        var tAbsRankine = T * 1.8;
        // Example: 1000 mol/m³ at MW 20 g/mol gives 0.02 g/cm³.
        var rhoGCm3 = molarDensity * mwMix / 1e6;

        var km = (9.4 + 0.02 * mwMix) * System.Math.Pow(tAbsRankine, 1.5) / (209.0 + 19.0 * mwMix + tAbsRankine);
        // Example: MW 20 at 540 °R gives x ≈ 5.53 and y ≈ 1.29.
        var x = 3.5 + 986.0 / tAbsRankine + 0.01 * mwMix;
        var y = 2.4 - 0.2 * x;

        // At zero density the exponential is 1, leaving the dilute-gas value km·1e-4 cP.
        var muCp = km * 1e-4 * System.Math.Exp(x * System.Math.Pow(rhoGCm3, y));

        return muCp * 1e-3; // cP → Pa·s
    }
}
