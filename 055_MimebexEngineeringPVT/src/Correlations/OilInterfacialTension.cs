using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Live-oil interfacial tension from two correlations: Baker-Swerdloff in pressure and Abdul-Majeed
/// in solution GOR.
/// </summary>
public static class OilInterfacialTension
{
    private static double SigmaDeadOil68ByBakerSwerdloff(double SGoilAPI)
    {
        return 39.0 - 0.2571 * SGoilAPI;
    }

    private static double SigmaDeadOil100ByBakerSwerdloff(double SGoilAPI)
    {
        return 37.5 - 0.2571 * SGoilAPI;
    }

    /// <summary>
    /// Temperature is in °F and clamped to the 68 °F and 100 °F lines, with linear interpolation
    /// between them. The two lines always differ by 1.5, so API 30 at 84 °F gives 31.287 − 0.75 =
    /// 30.537.
    /// </summary>
    private static double SigmaDeadOilByBakerSwerdloff(double SGoilAPI, double temperature)
    {
        if (temperature < 68) return SigmaDeadOil68ByBakerSwerdloff(SGoilAPI);
        if (temperature > 100) return SigmaDeadOil100ByBakerSwerdloff(SGoilAPI);

        return SigmaDeadOil68ByBakerSwerdloff(SGoilAPI)
            - (temperature - 68.0) * (SigmaDeadOil68ByBakerSwerdloff(SGoilAPI) - SigmaDeadOil100ByBakerSwerdloff(SGoilAPI)) / 32.0;
    }

    /// <summary>
    /// Calculates the interfacial tension (IFT) of live oil at given pressure and temperature using Baker and Swerdloff correlation (dynes/cm).
    /// </summary>
    /// <param name="SGoilAPI">Stock-tank oil gravity in °API.</param>
    /// <param name="T">Temperature.</param>
    /// <param name="P">Pressure.</param>
    public static InterfacialTension LiveOilByBakerSwerdloff(
        ApiGravity SGoilAPI,
        Temperature T,
        Pressure P)
    {
        PressureBounds.Any.Validate(P, nameof(P));

        TemperatureBounds.Any.Validate(T, nameof(T));

        GravityBounds.Api.Validate(SGoilAPI.Dmnl, "SGoilAPI.Dmnl");

        // Live-oil tension decays exponentially with pressure in psi. At 1000 psi the dead-oil
        // value is scaled by about 0.422.
        InterfacialTension retValue = InterfacialTension.FromDynesPerCm(
            SigmaDeadOilByBakerSwerdloff(SGoilAPI.Dmnl, T.DegF) *
            Math.Exp(-8.6306e-4 * P.Psi));

        InterfacialTensionBounds.Oil.Validate(retValue, nameof(P));
        return retValue;
    }

    /// <summary>
    /// Falls linearly with temperature in °F and with API gravity.
    /// </summary>
    private static double SigmaDeadOilByAbdulMajeed(double apiGravity, double temperature)
    {
        return (1.17013 - 0.001694 * temperature) * (38.085 - 0.259 * apiGravity);
    }

    /// <summary>
    /// Switches form at 50 m³/m³: a rational form below that and a power law from 50 upward.
    /// </summary>
    private static double LiveToDeadOilRatioByAbdulMajeed(double Rs_m3m3)
    {
        if (Rs_m3m3 < 50.0)
        {
            return 1.0 / (1.0 + 0.02549 * Math.Pow(Rs_m3m3, 1.0157));
        }

        return 32.0436 * Math.Pow(Rs_m3m3, -1.1367);
    }

    /// <summary>
    /// Calculates the interfacial tension of live oil at given pressure and temperature using Abdul-Majeed correlation (dynes/cm).
    /// </summary>
    /// <param name="SGoilAPI">Stock-tank oil gravity in °API.</param>
    /// <param name="T">Temperature.</param>
    /// <param name="Rso">Solution gas-oil ratio.</param>
    public static InterfacialTension LiveOilByAbdulMajeed(
        ApiGravity SGoilAPI,
        Temperature T,
        SolutionRelation Rso)
    {
        GorBounds.Solution.Validate(Rso.ScfPerStb, "Rso.ScfPerStb");

        TemperatureBounds.Any.Validate(T, nameof(T));

        GravityBounds.Api.Validate(SGoilAPI.Dmnl, "SGoilAPI.Dmnl");

        // One scf/stb is about 0.178107 m³/m³, so 500 scf/stb becomes about 89.05 and takes the
        // power-law branch.
        const double cubicMetersPerCubicMeterFromScfPerStb = 0.178107;

        // Convert Rs from scf/stb to m3/m3 for this correlation
        double Rs_m3m3 = Rso.ScfPerStb * cubicMetersPerCubicMeterFromScfPerStb;

        double sigmaDead = SigmaDeadOilByAbdulMajeed(SGoilAPI.Dmnl, T.DegF);
        double ratio = LiveToDeadOilRatioByAbdulMajeed(Rs_m3m3);

        InterfacialTension result = InterfacialTension.FromDynesPerCm(sigmaDead * ratio);
        InterfacialTensionBounds.Oil.Validate(result, nameof(result));

        return result;
    }
}
