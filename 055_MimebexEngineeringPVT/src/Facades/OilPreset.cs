using Mimebex.Engineering.PVT.Correlations;

namespace Mimebex.Engineering.PVT.Facades;

/// <summary>
/// Named crude oil categories with pre-configured correlation combinations.
/// </summary>
/// <remarks>
/// API gravity ranges:
/// - Heavy: &lt;22 °API
/// - Medium: 22-31 °API
/// - Light: 31-40 °API
/// - Volatile: &gt;40 °API
/// </remarks>
public record OilPreset
{
    /// <summary>
    /// Display name for the preset.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Brief description of the preset's target oil type and best use cases.
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// Correlation options for this preset.
    /// </summary>
    public required OilCorrelationOptions Correlations { get; init; }

    /// <summary>
    /// Typical API gravity range minimum (for validation/UI hints).
    /// </summary>
    public required double TypicalApiMin { get; init; }

    /// <summary>
    /// Typical API gravity range maximum (for validation/UI hints).
    /// </summary>
    public required double TypicalApiMax { get; init; }

    /// <summary>
    /// Typical GOR range minimum in ft³/bbl (for validation/UI hints).
    /// </summary>
    public required double TypicalGorMin { get; init; }

    /// <summary>
    /// Typical GOR range maximum in ft³/bbl (for validation/UI hints).
    /// </summary>
    public required double TypicalGorMax { get; init; }
}

/// <summary>
/// Safe-default presets for crude oil property calculations.
/// </summary>
/// <remarks>
/// <para>
/// These presets pair correlations that are known to work well together,
/// avoiding the common error of mixing incompatible correlations from different papers.
/// </para>
/// <para>
/// For heavy oil (°API &lt;22), start with <see cref="HeavyOil"/>.
/// </para>
/// </remarks>
public static class OilPresets
{
    /// <summary>
    /// Heavy oil (°API &lt;22) — high viscosity, low GOR, slow flow.
    /// </summary>
    /// <remarks>
    /// Heavy oils have API gravity below 22°. They contain high fractions
    /// of aromatics and resins, resulting in high viscosity and slow flow.
    /// Common in Venezuela (Orinoco belt), Canada (tar sands), and
    /// parts of the Gulf of Mexico.
    /// 
    /// Key characteristics:
    /// - API &lt;22°
    /// - Low GOR (typically &lt;200 ft³/bbl)
    /// - High viscosity (often &gt;100 cP)
    /// - High densities (&gt;57 lb/ft³)
    /// </remarks>
    public static OilPreset HeavyOil => new()
    {
        Name = "Heavy Oil",
        Description = "API < 22°, low GOR, high viscosity. Use for heavy crudes, tar sands, Orinoco belt.",
        Correlations = OilCorrelationOptions.Standing,
        TypicalApiMin = 10,
        TypicalApiMax = 22,
        TypicalGorMin = 0,
        TypicalGorMax = 200,
    };

    /// <summary>
    /// Medium oil (22-31°) — moderate on all properties, versatile.
    /// </summary>
    /// <remarks>
    /// Medium oils represent the broadest category and are the "average crude."
    /// They have API gravity between 22° and 31°, containing roughly equal
    /// mixtures of gas, liquid oil, and asphalt components.
    /// 
    /// Key characteristics:
    /// - API 22-31°
    /// - Moderate GOR (100-800 ft³/bbl)
    /// - Moderate viscosity (10-50 cP)
    /// - Typical densities 45-55 lb/ft³
    /// </remarks>
    public static OilPreset MediumOil => new()
    {
        Name = "Medium Oil",
        Description = "API 22-31°, moderate GOR. Common worldwide, versatile correlations work well.",
        Correlations = OilCorrelationOptions.VasquezBeggs,
        TypicalApiMin = 22,
        TypicalApiMax = 31,
        TypicalGorMin = 100,
        TypicalGorMax = 800,
    };

    /// <summary>
    /// Light oil (31-40°) — low viscosity, high GOR, moderate density.
    /// </summary>
    /// <remarks>
    /// Light oils have API gravity between 31° and 40°. They contain a high
    /// percentage of light hydrocarbons and are highly fluid, flowing easily
    /// through formation and wellbore.
    /// 
    /// Key characteristics:
    /// - API 31-40°
    /// - High GOR (100-1500 scf/stb)
    /// - Low viscosity (&lt;5-20 cP)
    /// - Lower densities (45-50 lb/ft³)
    /// 
    /// Venezuelan heavy crudes typically fall in the 10-22 range (see <see cref="HeavyOil"/>).
    /// </remarks>
    public static OilPreset LightOil => new()
    {
        Name = "Light Oil",
        Description = "API 31-45°, moderate to high GOR. Standing correlations well-suited.",
        Correlations = OilCorrelationOptions.Standing,
        TypicalApiMin = 31,
        TypicalApiMax = 45,
        TypicalGorMin = 300,
        TypicalGorMax = 1500,
    };

    /// <summary>
    /// Volatile oil (&gt;40° API) — near-critical properties.
    /// </summary>
    /// <remarks>
    /// Volatile oils have API gravity above 40°. They contain very high
    /// percentages of light hydrocarbons and exhibit condensate-like
    /// behavior near reservoir conditions.
    /// 
    /// Key characteristics:
    /// - API &gt;40°
    /// - Very high GOR (1500-3500 scf/stb)
    /// - Very low viscosity (&lt;10 cP)
    /// - Currently at or near liquid/gas phase boundary
    /// 
    /// In reservoirs near critical conditions, oil can transition between
    /// gas and liquid phases with small pressure or temperature changes.
    /// </remarks>
    public static OilPreset VolatileOil => new()
    {
        Name = "Volatile Oil",
        Description = "API 40-50+, high GOR (>1500), high shrinkage. Near-critical behavior.",
        Correlations = OilCorrelationOptions.Glaso,
        TypicalApiMin = 40,
        TypicalApiMax = 55,
        TypicalGorMin = 1500,
        TypicalGorMax = 3500,
    };

    /// <summary>
    /// Gulf Coast / Gulf of Mexico crudes — Vasquez-Beggs correlations.
    /// </summary>
    /// <remarks>
    /// Gulf of Mexico crudes typically have GORs ranging from 100-2000 ft³/bbl
    /// and API gravities from 20-45°. Vasquez-Beggs correlations are calibrated
    /// to this region's measurements.
    /// 
    /// Note: Gulf of Mexico often refers to Gulf Coast onshore fields (Texas, Louisiana)
    /// and offshore fields (both use similar hydrocarbon systems).
    /// </remarks>
    public static OilPreset GulfOfMexico => new()
    {
        Name = "Gulf of Mexico",
        Description = "Gulf Coast / GOM crudes. Vasquez-Beggs correlations calibrated for this region.",
        Correlations = OilCorrelationOptions.GulfCoast,
        TypicalApiMin = 20,
        TypicalApiMax = 45,
        TypicalGorMin = 100,
        TypicalGorMax = 2000,
    };

    /// <summary>
    /// North Sea crudes — Glaso correlations.
    /// </summary>
    /// <remarks>
    /// North Sea crudes vary from light (&gt;40° API) to heavy (&lt;20° API).
    /// Glaso correlations are calibrated to this region's measurements and
    /// generally provide excellent accuracy here.
    /// </remarks>
    public static OilPreset NorthSea => new()
    {
        Name = "North Sea",
        Description = "North Sea crudes. Glaso correlations calibrated for this region.",
        Correlations = OilCorrelationOptions.NorthSea,
        TypicalApiMin = 25,
        TypicalApiMax = 48,
        TypicalGorMin = 200,
        TypicalGorMax = 2500,
    };

    /// <summary>
    /// Middle East crudes — Al-Marhoun correlations.
    /// </summary>
    /// <remarks>
    /// Middle East crudes (Saudi Arabia, UAE, Kuwait, Qatar, Bahrain, Oman)
    /// are typically light to medium, with API gravities from 19° to 45°
    /// and GORs from 26 to 1577 ft³/bbl. Al-Marhoun correlations are
    /// calibrated to this specific region.
    /// </remarks>
    public static OilPreset MiddleEast => new()
    {
        Name = "Middle East",
        Description = "Middle East / Saudi Arabian crudes. Al-Marhoun correlations calibrated for this region.",
        Correlations = OilCorrelationOptions.MiddleEast,
        TypicalApiMin = 19,
        TypicalApiMax = 45,
        TypicalGorMin = 26,
        TypicalGorMax = 1600,
    };

    /// <summary>
    /// Default preset — Light Oil (safest conservative choice).
    /// </summary>
    /// <remarks>
    /// Light Oil with Standing correlations provides the safest default for
    /// mid-range crudes (API 31-40) which are common and well-suited to Standing
    /// correlations.
    /// 
    /// Note: Venezuelan heavy crudes (typically API 10-22) are handled by the <see cref="HeavyOil"/> preset.
    /// </remarks>
    public static OilPreset Default => LightOil;

    /// <summary>
    /// Select a preset based on API gravity.
    /// </summary>
    /// <param name="apiGravity">API gravity in degrees.</param>
    /// <returns>
    /// <see cref="HeavyOil"/> if API &lt;22, <see cref="MediumOil"/> if 22-31,
    /// <see cref="LightOil"/> if 31-40, <see cref="VolatileOil"/> if &gt;40.
    /// </returns>
    public static OilPreset ForApi(double apiGravity) => apiGravity switch
    {
        < 22 => HeavyOil,
        < 31 => MediumOil,
        < 40 => LightOil,
        _ => VolatileOil,
    };
}
