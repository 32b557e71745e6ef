using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Provides methods for calculating the isothermal compressibility of oil.
/// </summary>
public static class OilCompressibility
{
    /// <summary>
    /// Computes the undersaturated isothermal oil compressibility using
    /// Vasquez-Beggs (1980) correlation (C1).
    /// </summary>
    /// <remarks>Applicable for pressures above bubble point. Input validation ensures physically realistic pressures, temperatures, and gas/oil properties.</remarks>
    /// <param name="Rsob">Solution GOR at bubble point (SCF/STB).</param>
    /// <param name="SGgas">Specific gravity of associated gas (air = 1).</param>
    /// <param name="SGoilAPI">Stock-tank oil gravity (°API).</param>
    /// <param name="T">Reservoir temperature (degF).</param>
    /// <param name="P">Reservoir pressure (psia).</param>
    public static Compressibility UnderSaturatedByVasquezBeggs1980(
        SolutionRelation Rsob,
        GasSpecificGravity SGgas,
        ApiGravity SGoilAPI,
        Temperature T,
        Pressure P)
    {
        GorBounds.Solution.Validate(Rsob.ScfPerStb, "Rsob.ScfPerStb");

        GravityBounds.Gas.Validate(SGgas.Dmnl, "SGgas.Dmnl");

        GravityBounds.Api.Validate(SGoilAPI.Dmnl, "SGoilAPI.Dmnl");

        TemperatureBounds.Reservoir.Validate(T, nameof(T));

        PressureBounds.Reservoir.Validate(P, nameof(P));

        // Linear in each input, divided by P·10⁵. For example, Rsob 500, T 200 °F, SGgas 0.8, API
        // 35 and P 3000 give 4004.35/3e8 ≈ 1.33e-5 1/psi. Low inputs can make the numerator
        // negative, which then has to pass CompressibilityBounds.Any.
        double co = (
            (5 * Rsob.ScfPerStb) +
            (17.2 * T.DegF) -
            (1180 * SGgas.Dmnl) +
            (12.61 * SGoilAPI.Dmnl) -
            1433) / (P.Psi * 100000.0);

        CompressibilityBounds.Any.Validate(co, "result");
        return Compressibility.From1PerPsi(co);
    }

    /// <summary>
    /// Computes the saturated isothermal oil compressibility using
    /// Villena-Lanzi (1985) correlation (C9).
    /// </summary>
    /// <remarks>Provides reliable estimates for live oils below bubble point pressure.</remarks>
    /// <param name="P">Current reservoir pressure (psia).</param>
    /// <param name="Pb">Bubble point pressure at current Rs (psia).</param>
    /// <param name="T">Reservoir temperature (degF).</param>
    /// <param name="SGoilAPI">Stock-tank oil gravity (°API).</param>
    /// <param name="Rsob">Current solution GOR at Pb (SCF/STB).</param>
    public static Compressibility SaturatedByVillenaLanzi1985(
        Pressure P,
        Pressure Pb,
        Temperature T,
        SolutionRelation Rsob,
        ApiGravity SGoilAPI)
    {
        PressureBounds.Reservoir.Validate(P, nameof(P));

        PressureBounds.BubblePoint.Validate(Pb, nameof(Pb));

        TemperatureBounds.Reservoir.Validate(T, nameof(T));

        GorBounds.Solution.Validate(Rsob.ScfPerStb, "Rsob.ScfPerStb");

        GravityBounds.Api.Validate(SGoilAPI.Dmnl, "SGoilAPI.Dmnl");

        // This correlation is for saturated oil, so the current pressure may not exceed the bubble
        // point.
        Validate.That(P.Psi, "P.Psi")
            .IsLessOrEqual(Pb.Psi);

        // Additional physical sanity checks not covered by bounds validation
        if (Rsob.ScfPerStb <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(Rsob),
                Rsob.ScfPerStb,
                "Solution GOR must be greater than 0 SCF/STB.");
        }

        // Power-law form: every input enters through Math.Log, so each must be positive. Rsob is
        // guarded above; P, Pb, T in °F and API depend on their bounds to stay positive.
        double co = Math.Exp(
            -0.664
            - 1.43 * Math.Log(P.Psi)
            - 0.395 * Math.Log(Pb.Psi)
            + 0.390 * Math.Log(T.DegF)
            + 0.455 * Math.Log(Rsob.ScfPerStb)
            + 0.262 * Math.Log(SGoilAPI.Dmnl));

        CompressibilityBounds.Any.Validate(co, "result");
        return Compressibility.From1PerPsi(co);
    }
}
