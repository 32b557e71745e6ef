using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Gas volume factor correlation.
/// </summary>
public static class GasVolumeFactor
{
    /// <summary>
    /// Calculate gas volume factor from pressure, temperature, and gas compressibility factor.
    /// </summary>
    /// <param name="P">Pressure.</param>
    /// <param name="T">Temperature.</param>
    /// <param name="zFactor">Gas compressibility factor.</param>
    /// <returns>Gas volume factor.</returns>
    public static VolumeFactor Bg(Pressure P, Temperature T, GasCompressibilityFactor zFactor)
    {
        // Pressure is the divisor and is held to reservoir bounds, which are narrower than the Any
        // bounds used for density.
        PressureBounds.Reservoir.Validate(P, nameof(P));
        TemperatureBounds.AnyRankine.Validate(T, nameof(T));
        ZFactorBounds.Gas.Validate(zFactor.Dmnl, nameof(zFactor) + "." + nameof(zFactor.Dmnl));

        // Bg = 0.0282793·z·T/P in rcf/scf, with T in °R and P in psi. Example: z 0.9, 660 °R and
        // 2000 psi give about 0.0084 rcf/scf.
        double result = 0.0282793 * zFactor.Dmnl * T.DegR / P.Psi;
        FvfBounds.Gas.Validate(result, nameof(result));
        return VolumeFactor.FromRcfPerScf(result);
    }

    /// <summary>
    /// Calculate gas volume factor from pressure, temperature, and gas specific gravity.
    /// </summary>
    /// <param name="P">Pressure.</param>
    /// <param name="T">Temperature.</param>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <returns>Gas volume factor.</returns>
    public static VolumeFactor Bg2(Pressure P, Temperature T, GasSpecificGravity SGgas)
    {
        // Checked before the z-factor solve, so an out-of-range pressure fails before that work.
        // Bg repeats the check.
        PressureBounds.Reservoir.Validate(P, nameof(P));
        GasCompressibilityFactor z = GasZFactor.ByDranchukAbouKassem(SGgas, P, T);

        return Bg(P, T, z);
    }
}
