/*
 * Named ranges that the steam calculations check inputs and results against. They are static
 * readonly instances, created once and shared by every caller. Each entry gives a label and a
 * unit, then two pairs of numbers. In every entry the second pair lies inside the first.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Steam;

/// <summary>
/// Plausibility guards for thermal oil-recovery screening.
/// </summary>
public static class SteamBounds
{
    /// <summary>
    /// The positive lower limit keeps the latent-heat term in MandlVolek.LatentHeatFraction above
    /// zero.
    /// </summary>
    public static readonly ScalarBounds SteamQuality = new("Steam quality", "fraction", 1e-6, 1, 0.4, 0.85);
    /// <summary>
    /// The upper limit below 1 keeps 1 − fhv positive, so the bisection in
    /// MandlVolek.DimensionlessCriticalTime has a reachable target.
    /// </summary>
    public static readonly ScalarBounds LatentHeatFraction = new("Latent-heat fraction", "fraction", 1e-6, 0.999999, 0.4, 0.85);
    /// <summary>
    /// The lower limit of 0 admits tD = 0, which the thermal-efficiency functions handle directly.
    /// </summary>
    public static readonly ScalarBounds DimensionlessTime = new("Dimensionless time", "dimensionless", 0, 1_000_000, 0.05, 50);
    public static readonly ScalarBounds TimeDays = new("Time", "d", 1e-6, 1_000_000, 1, 3650);
    /// <summary>
    /// A lower limit of 1 keeps the divisors in LatentHeatFraction and OilSteamRatio positive.
    /// </summary>
    public static readonly ScalarBounds TemperatureDifferenceF = new("Steam-to-reservoir temperature difference", "deltaF", 1, 800, 150, 450);
    /// <summary>
    /// Must stay positive because TimeDaysFromDimensionless divides by 4·λ.
    /// </summary>
    public static readonly ScalarBounds OverburdenConductivity = new("Overburden thermal conductivity", "Btu[IT]/(d.ft.deltaF)", 1e-3, 200, 10, 40);
    /// <summary>
    /// Also a divisor in OilSteamRatio, so zero is excluded.
    /// </summary>
    public static readonly ScalarBounds ReservoirHeatCapacity = new("Reservoir volumetric heat capacity", "Btu[IT]/(ft3.deltaF)", 1, 80, 25, 45);
    public static readonly ScalarBounds HeatInjectionBtuPerDay = new("Heat injection rate", "Btu[IT]/d", 1, 1e14, 1e8, 1e11);
    public static readonly ScalarBounds SteamInjectionCweBblPerDay = new("Steam injection rate (CWE)", "bbl/d", 1e-6, 1e6, 100, 5000);
    public static readonly ScalarBounds OilSaturationChange = new("Steam-zone oil saturation change", "fraction", 1e-6, 1, 0.25, 0.65);
    /// <summary>
    /// A lower limit of 0 allows a zero efficiency to yield a ratio of zero.
    /// </summary>
    public static readonly ScalarBounds OilSteamRatio = new("Oil-steam ratio", "bbl/bbl", 0, 20, 0.05, 0.6);
    /// <summary>
    /// Spans exactly 0..1, the same range the Math.Clamp calls in MyhillStegemeier force
    /// efficiencies into.
    /// </summary>
    public static readonly ScalarBounds ThermalEfficiency = new("Thermal efficiency", "fraction", 0, 1, 0.15, 0.85);
    public static readonly ScalarBounds ShapeFactor = new("van Lookeren shape factor", "dimensionless", 1e-3, 100, 0.3, 8);
    public static readonly ScalarBounds OverrideCoefficient = new("Steam-override coefficient", "dimensionless", 1, 1e6, 1, 20);
    public static readonly ScalarBounds OverrideMobilityRatio = new("van Lookeren mobility ratio", "dimensionless", 0, 0.999999, 0, 0.3);
    public static readonly ScalarBounds VerticalSweep = new("Vertical sweep", "fraction", 0, 1, 0.33, 1);
    public static readonly ScalarBounds RadiusRatio = new("Radius over steam-zone top radius", "dimensionless", 1e-12, 1, 0.1, 1);
    public static readonly ScalarBounds LinearWidthFt = new("Linear steam-flow width", "ft", 1e-3, 100_000, 50, 2000);
    public static readonly ScalarBounds SoakOrProductionDays = new("Soak or production time", "d", 0, 1_000_000, 0, 365);
    public static readonly ScalarBounds HeatedRadiusFt = new("Heated-zone radius", "ft", 0.05, 100_000, 10, 200);
    public static readonly ScalarBounds WellRadiusFt = new("Well radius", "ft", 0.01, 10, 0.2, 0.5);
    public static readonly ScalarBounds DrainageRadiusFt = new("Drainage radius", "ft", 10, 100_000, 100, 1000);
    public static readonly ScalarBounds ProductivityRatio = new("Productivity-index ratio", "dimensionless", 1e-6, 1e6, 1, 50);
    public static readonly ScalarBounds ColdOilRateStbPerDay = new("Cold oil rate", "STB/d", 0, 1e6, 5, 500);
    public static readonly ScalarBounds PatternAreaFt2 = new("Pattern area", "ft2", 100, 1e9, 40000, 2_000_000);
    public static readonly ScalarBounds ThermalDiffusivity = new("Thermal diffusivity", "square feet per day", 1e-6, 20, 0.3, 1.5);
    public static readonly ScalarBounds InitialOilSaturation = new("Initial oil saturation", "fraction", 1e-6, 1, 0.4, 0.8);
}
