using Mimebex.Engineering.PVT.Correlations;

namespace Mimebex.Engineering.PVT.Facades;

/// <summary>
/// Specifies which correlation to use for each oil property type.
/// </summary>
/// <remarks>
/// Oil correlations are empirical equations derived from field measurements.
/// Different correlations work better for different oil types and geographic regions.
/// 
/// Standard paired options provide compatible Rs and Bo correlations.
/// Mix-and-match is also supported for advanced users.
/// </remarks>
public record OilCorrelationOptions
{
    #region Core Properties (Rs, Bo, Pb)

    /// <summary>
    /// Solution gas-oil ratio correlation.
    /// </summary>
    public required RsCorrelation Rs { get; init; }

    /// <summary>
    /// Oil formation volume factor correlation (saturated).
    /// </summary>
    public required BoCorrelation Bo { get; init; }

    /// <summary>
    /// Bubble point pressure correlation.
    /// </summary>
    public required PbCorrelation Pb { get; init; }

    #endregion

    #region Viscosity Properties

    /// <summary>
    /// Dead oil viscosity correlation (μod).
    /// </summary>
    public required DeadOilViscosityCorrelation DeadOilViscosity { get; init; }

    /// <summary>
    /// Live oil viscosity correlation (μo).
    /// </summary>
    public required LiveOilViscosityCorrelation LiveOilViscosity { get; init; }

    /// <summary>
    /// Undersaturated oil viscosity correlation.
    /// </summary>
    public required UndersaturatedOilViscosityCorrelation UndersaturatedOilViscosity { get; init; }

    #endregion

    #region Compressibility

    /// <summary>
    /// Undersaturated oil compressibility correlation (co).
    /// </summary>
    public required UndersaturatedOilCompressibilityCorrelation UndersaturatedOilCompressibility { get; init; }

    #endregion

    #region Standard Pairings

    /// <summary>
    /// Standing (1947) correlations for Pb, Rs, Bo.
    /// Best for light oils (API &gt;30°) at moderate temperatures.
    /// </summary>
    public static OilCorrelationOptions Standing => new()
    {
        Rs = SolutionGasOilRelation.ByStanding1947,
        Bo = OilVolumeFactor.SaturatedByStanding1947,
        Pb = BubblePointPressure.ByStanding,
        DeadOilViscosity = OilViscosity.DeadByBeal1946,
        LiveOilViscosity = OilViscosity.SaturatedByBeggsRobinson1975,
        UndersaturatedOilViscosity = OilViscosity.UndersaturatedByKouzel1965,
        UndersaturatedOilCompressibility = OilCompressibility.UnderSaturatedByVasquezBeggs1980,
    };

    /// <summary>
    /// Vasquez-Beggs (1980) correlations for Pb, Rs, Bo.
    /// Good general-purpose correlations using separator gas gravity.
    /// </summary>
    public static OilCorrelationOptions VasquezBeggs => new()
    {
        Rs = SolutionGasOilRelation.ByVasquezBeggs1980,
        Bo = OilVolumeFactor.SaturatedByVasquezBeggs1980,
        Pb = BubblePointPressure.ByVasquezBeggs,
        DeadOilViscosity = OilViscosity.DeadByBeal1946,
        LiveOilViscosity = OilViscosity.SaturatedByBeggsRobinson1975,
        UndersaturatedOilViscosity = OilViscosity.UnderSaturatedByVasquezBeggs1980,
        UndersaturatedOilCompressibility = OilCompressibility.UnderSaturatedByVasquezBeggs1980,
    };

    /// <summary>
    /// Glaso (1980) correlations for Pb, Rs, Bo.
    /// Well-calibrated for North Sea crudes.
    /// </summary>
    public static OilCorrelationOptions Glaso => new()
    {
        Rs = SolutionGasOilRelation.ByGlaso1980,
        Bo = OilVolumeFactor.SaturatedByGlaso1980,
        Pb = BubblePointPressure.ByGlaso,
        DeadOilViscosity = OilViscosity.DeadByGlaso1980,
        LiveOilViscosity = OilViscosity.SaturatedByChewConnally1959,
        UndersaturatedOilViscosity = OilViscosity.UndersaturatedByKouzel1965,
        UndersaturatedOilCompressibility = OilCompressibility.UnderSaturatedByVasquezBeggs1980,
    };

    /// <summary>
    /// Al-Marhoun (1988) correlations for Pb, Rs, Bo.
    /// Calibrated for Middle East fields at reservoir temperature.
    /// </summary>
    public static OilCorrelationOptions AlMarhoun => new()
    {
        Rs = SolutionGasOilRelation.ByAlMarhoun1988,
        Bo = OilVolumeFactor.SaturatedByAlMarhoun1988,
        Pb = BubblePointPressure.ByAlMarhoun,
        DeadOilViscosity = OilViscosity.DeadByBeal1946,
        LiveOilViscosity = OilViscosity.SaturatedByBeggsRobinson1975,
        UndersaturatedOilViscosity = OilViscosity.UndersaturatedByKouzel1965,
        UndersaturatedOilCompressibility = OilCompressibility.UnderSaturatedByVasquezBeggs1980,
    };

    /// <summary>
    /// Petrosky-Farshad (1993) correlations for Pb, Rs, Bo.
    /// Calibrated for Gulf of Mexico crudes.
    /// </summary>
    public static OilCorrelationOptions PetroskyFarshad => new()
    {
        Rs = SolutionGasOilRelation.ByPetroskyFarshad1993,
        Bo = OilVolumeFactor.SaturatedByPetrosky1990,
        Pb = BubblePointPressure.ByPetroskyFarshad,
        DeadOilViscosity = OilViscosity.DeadByBeal1946,
        LiveOilViscosity = OilViscosity.SaturatedByBeggsRobinson1975,
        UndersaturatedOilViscosity = OilViscosity.UndersaturatedByKouzel1965,
        UndersaturatedOilCompressibility = OilCompressibility.UnderSaturatedByVasquezBeggs1980,
    };

    #endregion

    #region Regional Aliases

    /// <summary>
    /// Gulf Coast / GOM crudes — Vasquez-Beggs.
    /// </summary>
    public static OilCorrelationOptions GulfCoast => VasquezBeggs;

    /// <summary>
    /// North Sea crudes — Glaso.
    /// </summary>
    public static OilCorrelationOptions NorthSea => Glaso;

    /// <summary>
    /// Middle East crudes — Al-Marhoun.
    /// </summary>
    public static OilCorrelationOptions MiddleEast => AlMarhoun;

    /// <summary>
    /// Default correlations — Standing (general purpose).
    /// </summary>
    public static OilCorrelationOptions Default => Standing;

    #endregion
}
