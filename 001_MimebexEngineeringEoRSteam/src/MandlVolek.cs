/*
 * Works out when a steam zone reaches its critical time, the point after which the injected latent
 * heat can no longer supply what the surrounding rock takes from it. LatentHeatFraction turns
 * steam quality, latent heat and temperature rise into fhv, the share of injected heat carried as
 * latent heat. DimensionlessCriticalTime bisects for the dimensionless time at which
 * MarxLangenheim.InstantaneousHeatRemainingFraction falls to 1 − fhv. TimeDaysFromDimensionless
 * then scales that time to days. Evaluate chains the three steps and returns every intermediate
 * value, and each step checks its inputs and results against SteamBounds ranges.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.EoR.Steam;

namespace Mimebex.Engineering.EoR.Steam;

/// <summary>
/// Mandl & Volek dimensionless critical-time algorithms.
/// </summary>
public static class MandlVolek
{
    public const double WaterSpecificHeatBtuPerLbF = 1.0;
    /// <summary>
    /// Dividing a value in kJ/kg by this factor gives Btu/lb, so 2326 kJ/kg becomes 1000 Btu/lb.
    /// </summary>
    public const double KjPerKgPerBtuItPerLb = 2.326;

    public static double LatentHeatFraction(double quality, double latentHeatKjPerKg, double temperatureDifferenceF)
    {
        SteamBounds.SteamQuality.Validate(quality, nameof(quality));
        SteamBounds.TemperatureDifferenceF.Validate(temperatureDifferenceF, nameof(temperatureDifferenceF));
        if (!double.IsFinite(latentHeatKjPerKg) || latentHeatKjPerKg <= 0)
            throw new ArgumentOutOfRangeException(nameof(latentHeatKjPerKg), latentHeatKjPerKg, "Latent heat must be a finite positive value, [kJ/kg].");
        // Despite the name, this holds latent heat in Btu per pound, so that it shares units with
        // the reservoir term below.
        double hfgLbPerLb = latentHeatKjPerKg / KjPerKgPerBtuItPerLb;
        double steamEnthalpy = quality * hfgLbPerLb;
        double reservoirTerm = WaterSpecificHeatBtuPerLbF * temperatureDifferenceF;
        // fhv = x·hfg / (cw·ΔT + x·hfg). For example, quality 0.8 and 2326 kJ/kg give 800 Btu/lb,
        // and ΔT = 300 °F gives 300, so fhv = 800/1100 ≈ 0.727. The denominator stays positive
        // because the checks above require ΔT ≥ 1 and positive quality and latent heat.
        double fhv = steamEnthalpy / (reservoirTerm + steamEnthalpy);
        SteamBounds.LatentHeatFraction.Validate(fhv, "fhv");
        return fhv;
    }

    /// <summary>
    /// Takes latent heat from the SaturatedSteam correlation, so steamTemperature must lie in its
    /// 90–300 °C window.
    /// </summary>
    public static double LatentHeatFractionFromSteamTables(double quality, Temperature steamTemperature, double temperatureDifferenceF)
    {
        double hfgKjPerKg = SaturatedSteam.LatentHeatKjPerKg(steamTemperature);
        return LatentHeatFraction(quality, hfgKjPerKg, temperatureDifferenceF);
    }

    public static double DimensionlessCriticalTime(double latentHeatFraction)
    {
        SteamBounds.LatentHeatFraction.Validate(latentHeatFraction, nameof(latentHeatFraction));
        // The critical time is the tD at which e^tD·erfc(√tD) equals 1 − fhv. Because that
        // function falls steadily from 1 toward 0, the root is unique. The upper bound 0.999999 on
        // fhv keeps this target at 1e-6 or more.
        double targetRemainingHeat = 1 - latentHeatFraction;
        double lo = 0;
        double hi = 1;
        // Doubles hi until it brackets the root. A large fhv gives a small target and needs many
        // doublings.
        while (MarxLangenheim.InstantaneousHeatRemainingFraction(hi) > targetRemainingHeat)
        {
            hi *= 2;
        }

        // The loop keeps f(lo) > target ≥ f(hi) and stops once the bracket is narrower than 1e-12
        // of hi.
        while (hi - lo > 1e-12 * hi)
        {
            double mid = 0.5 * (lo + hi);
            if (MarxLangenheim.InstantaneousHeatRemainingFraction(mid) > targetRemainingHeat)
                lo = mid;
            else
                hi = mid;
        }

        double td = 0.5 * (lo + hi);
        SteamBounds.DimensionlessTime.Validate(td, "tDc");
        return td;
    }

    /// <summary>
    /// Applies tc = tD·h²·M / (4·λ), the inverse of MarxLangenheim.DimensionlessTime. For example,
    /// tD = 1, h = 50 ft, M = 35 and λ = 24 give 2500·35/96 ≈ 911.5 days.
    /// </summary>
    public static double TimeDaysFromDimensionless(
        double dimensionlessTime,
        double overburdenConductivityBtuPerFtDayF,
        double reservoirHeatCapacityBtuPerFt3F,
        Length thickness)
    {
        SteamBounds.DimensionlessTime.Validate(dimensionlessTime, nameof(dimensionlessTime));
        SteamBounds.OverburdenConductivity.Validate(overburdenConductivityBtuPerFtDayF, nameof(overburdenConductivityBtuPerFtDayF));
        SteamBounds.ReservoirHeatCapacity.Validate(reservoirHeatCapacityBtuPerFt3F, nameof(reservoirHeatCapacityBtuPerFt3F));
        // Thickness is a Length and has no SteamBounds entry, so it is checked here instead.
        if (thickness.Feet <= 0)
            throw new ArgumentOutOfRangeException(nameof(thickness), thickness.Feet, "Thickness must be positive, [ft].");
        double h = thickness.Feet;
        return dimensionlessTime * h * h * reservoirHeatCapacityBtuPerFt3F / (4 * overburdenConductivityBtuPerFtDayF);
    }

    public static double CriticalTimeDays(
        double latentHeatFraction,
        double overburdenConductivityBtuPerFtDayF,
        double reservoirHeatCapacityBtuPerFt3F,
        Length thickness)
    {
        double time = TimeDaysFromDimensionless(DimensionlessCriticalTime(latentHeatFraction), overburdenConductivityBtuPerFtDayF, reservoirHeatCapacityBtuPerFt3F, thickness);
        SteamBounds.TimeDays.Validate(time, "tc");
        return time;
    }

    /// <summary>
    /// Takes latent heat directly in kJ/kg; to use the steam-table value instead, call
    /// LatentHeatFractionFromSteamTables first.
    /// </summary>
    public static MandlVolekCriticalTime Evaluate(double quality, double latentHeatKjPerKg, double temperatureDifferenceF, double overburdenConductivityBtuPerFtDayF, double reservoirHeatCapacityBtuPerFt3F, Length thickness)
    {
        double fhv = LatentHeatFraction(quality, latentHeatKjPerKg, temperatureDifferenceF);
        double tdc = DimensionlessCriticalTime(fhv);
        double time = TimeDaysFromDimensionless(tdc, overburdenConductivityBtuPerFtDayF, reservoirHeatCapacityBtuPerFt3F, thickness);
        SteamBounds.TimeDays.Validate(time, "tc");
        return new MandlVolekCriticalTime(fhv, tdc, time);
    }
}

/// <summary>
/// Immutable result of Evaluate: fhv, the dimensionless critical time, and that time in days.
/// </summary>
public sealed class MandlVolekCriticalTime
{
    public MandlVolekCriticalTime(double latentHeatFraction, double dimensionlessCriticalTime, double criticalTimeDays)
    {
        LatentHeatFraction = latentHeatFraction;
        DimensionlessCriticalTime = dimensionlessCriticalTime;
        CriticalTimeDays = criticalTimeDays;
    }
    public double LatentHeatFraction { get; }
    public double DimensionlessCriticalTime { get; }
    public double CriticalTimeDays { get; }
}
