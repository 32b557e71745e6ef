/*
 * Estimates steamflood thermal efficiency and oil-steam ratio with the Myhill–Stegemeier approach.
 * Heat loss follows the Marx–Langenheim functions until the dimensionless critical time. After it,
 * a term scaled by 1 − fhv and started at tD − tDc is subtracted, so that only the latent share
 * keeps working. Cumulative efficiency uses G/tD and instantaneous efficiency uses e^tD·erfc(√tD).
 * OilSteamRatio converts either efficiency into stock-tank oil per barrel of cold-water-equivalent
 * steam. Evaluate gets tDc from MandlVolek, computes both efficiencies at one tD, and turns each
 * into a ratio.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Steam;

/// <summary>
/// Myhill & Stegemeier oil-steam-ratio algorithms.
/// </summary>
public static class MyhillStegemeier
{
    /// <summary>Cubic feet per reservoir barrel.</summary>
    public const double Ft3PerRb = 5.614583333;

    /// <summary>
    /// Before tDc the result is G(tD)/tD. For example, at tD = 1 that is ≈ 0.428 + 1.128 − 1 ≈
    /// 0.556, whenever tDc ≥ 1.
    /// </summary>
    public static double CumulativeThermalEfficiency(double dimensionlessTime, double dimensionlessCriticalTime, double latentHeatFraction)
    {
        SteamBounds.DimensionlessTime.Validate(dimensionlessTime, nameof(dimensionlessTime));
        SteamBounds.DimensionlessTime.Validate(dimensionlessCriticalTime, nameof(dimensionlessCriticalTime));
        SteamBounds.LatentHeatFraction.Validate(latentHeatFraction, nameof(latentHeatFraction));
        // At tD = 0 no heat has been lost, and G/tD would divide by zero, so the result is 1.
        if (dimensionlessTime <= 0) return 1;
        double g = MarxLangenheim.G(dimensionlessTime);
        // Superposes a delayed loss term that starts at tDc and is weighted by the sensible-heat
        // share 1 − fhv.
        if (dimensionlessTime > dimensionlessCriticalTime)
            g -= (1 - latentHeatFraction) * MarxLangenheim.G(dimensionlessTime - dimensionlessCriticalTime);
        // The clamp keeps any rounding just outside [0, 1] from failing the ThermalEfficiency
        // check.
        double eh = Math.Clamp(g / dimensionlessTime, 0, 1);
        SteamBounds.ThermalEfficiency.Validate(eh, "eh");
        return eh;
    }

    public static double InstantaneousThermalEfficiency(double dimensionlessTime, double dimensionlessCriticalTime, double latentHeatFraction)
    {
        SteamBounds.DimensionlessTime.Validate(dimensionlessTime, nameof(dimensionlessTime));
        SteamBounds.DimensionlessTime.Validate(dimensionlessCriticalTime, nameof(dimensionlessCriticalTime));
        SteamBounds.LatentHeatFraction.Validate(latentHeatFraction, nameof(latentHeatFraction));
        // Despite its name, the variable first holds the retained fraction e^tD·erfc(√tD), which
        // is 1 at tD = 0. The term subtracted after tDc is shaped the same way.
        double lostHeatFraction = MarxLangenheim.InstantaneousHeatRemainingFraction(dimensionlessTime);
        if (dimensionlessTime > dimensionlessCriticalTime)
            lostHeatFraction -= (1 - latentHeatFraction) * MarxLangenheim.InstantaneousHeatRemainingFraction(dimensionlessTime - dimensionlessCriticalTime);
        double eh = Math.Clamp(lostHeatFraction, 0, 1);
        SteamBounds.ThermalEfficiency.Validate(eh, "eh");
        return eh;
    }

    /// <summary>
    /// Computes OSR = Eh·Q·φ·ΔSo / (qs·M·ΔT·5.6146·Bo). Q/(M·ΔT) is heated volume in ft³/d, φ·ΔSo
    /// turns it into displaced oil, Ft3PerRb converts to reservoir barrels, and Bo converts to
    /// stock-tank barrels. For example, Eh 0.5, Q 1e9, φ 0.3, ΔSo 0.4, qs 1000, M 35, ΔT 300 and Bo
    /// 1.05 give 6e7 / 6.19e7 ≈ 0.97.
    /// </summary>
    public static double OilSteamRatio(
        double thermalEfficiency,
        double heatInjectionBtuPerDay,
        double steamInjectionCweBblPerDay,
        double reservoirHeatCapacityBtuPerFt3F,
        double temperatureDifferenceF,
        double porosity,
        double oilSaturationChange,
        double oilFvfRbPerStb)
    {
        SteamBounds.ThermalEfficiency.Validate(thermalEfficiency, nameof(thermalEfficiency));
        SteamBounds.HeatInjectionBtuPerDay.Validate(heatInjectionBtuPerDay, nameof(heatInjectionBtuPerDay));
        SteamBounds.SteamInjectionCweBblPerDay.Validate(steamInjectionCweBblPerDay, nameof(steamInjectionCweBblPerDay));
        SteamBounds.ReservoirHeatCapacity.Validate(reservoirHeatCapacityBtuPerFt3F, nameof(reservoirHeatCapacityBtuPerFt3F));
        SteamBounds.TemperatureDifferenceF.Validate(temperatureDifferenceF, nameof(temperatureDifferenceF));
        PorosityBounds.Positive.Validate(porosity, nameof(porosity));
        SteamBounds.OilSaturationChange.Validate(oilSaturationChange, nameof(oilSaturationChange));
        FvfBounds.Oil.Validate(oilFvfRbPerStb, nameof(oilFvfRbPerStb));
        double osr = thermalEfficiency * heatInjectionBtuPerDay * porosity * oilSaturationChange /
            (steamInjectionCweBblPerDay * reservoirHeatCapacityBtuPerFt3F * temperatureDifferenceF * Ft3PerRb * oilFvfRbPerStb);
        SteamBounds.OilSteamRatio.Validate(osr, "osr");
        return osr;
    }

    /// <summary>
    /// Takes fhv directly, not steam quality; MandlVolek.LatentHeatFraction can supply it.
    /// </summary>
    public static OilSteamRatioReport Evaluate(double dimensionlessTime, double latentHeatFraction, double heatInjectionBtuPerDay, double steamInjectionCweBblPerDay, double reservoirHeatCapacityBtuPerFt3F, double temperatureDifferenceF, double porosity, double oilSaturationChange, double oilFvfRbPerStb)
    {
        // Despite the name td, this is the dimensionless critical time tDc, not the elapsed
        // dimensionless time.
        double td = MandlVolek.DimensionlessCriticalTime(latentHeatFraction);
        double ehCumulative = CumulativeThermalEfficiency(dimensionlessTime, td, latentHeatFraction);
        double ehInstantaneous = InstantaneousThermalEfficiency(dimensionlessTime, td, latentHeatFraction);
        return new OilSteamRatioReport(
            latentHeatFraction,
            td,
            dimensionlessTime,
            ehCumulative,
            ehInstantaneous,
            OilSteamRatio(ehCumulative, heatInjectionBtuPerDay, steamInjectionCweBblPerDay, reservoirHeatCapacityBtuPerFt3F, temperatureDifferenceF, porosity, oilSaturationChange, oilFvfRbPerStb),
            OilSteamRatio(ehInstantaneous, heatInjectionBtuPerDay, steamInjectionCweBblPerDay, reservoirHeatCapacityBtuPerFt3F, temperatureDifferenceF, porosity, oilSaturationChange, oilFvfRbPerStb));
    }
}

/// <summary>
/// Immutable snapshot of every input ratio and result of MyhillStegemeier.Evaluate, for both the
/// cumulative and the instantaneous basis.
/// </summary>
public sealed class OilSteamRatioReport
{
    public OilSteamRatioReport(double latentHeatFraction, double dimensionlessCriticalTime, double dimensionlessTime,
        double cumulativeThermalEfficiency, double instantaneousThermalEfficiency,
        double cumulativeOilSteamRatio, double instantaneousOilSteamRatio)
    {
        LatentHeatFraction = latentHeatFraction;
        DimensionlessCriticalTime = dimensionlessCriticalTime;
        DimensionlessTime = dimensionlessTime;
        CumulativeThermalEfficiency = cumulativeThermalEfficiency;
        InstantaneousThermalEfficiency = instantaneousThermalEfficiency;
        CumulativeOilSteamRatio = cumulativeOilSteamRatio;
        InstantaneousOilSteamRatio = instantaneousOilSteamRatio;
    }

    public double LatentHeatFraction { get; }
    public double DimensionlessCriticalTime { get; }
    public double DimensionlessTime { get; }
    public double CumulativeThermalEfficiency { get; }
    public double InstantaneousThermalEfficiency { get; }
    public double CumulativeOilSteamRatio { get; }
    public double InstantaneousOilSteamRatio { get; }
}
