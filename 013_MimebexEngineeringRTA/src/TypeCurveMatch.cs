namespace Mimebex.Engineering.RTA;

/// <summary>
/// Dimensionless type-curve match result with permeability-thickness, skin and optional drainage area;
/// an optional radial-composite match adds mobility ratio and front radius.
/// </summary>
public sealed class TypeCurveMatch
{
    public double PermeabilityThickness { get; }
    public double SkinFactor { get; }
    /// <summary>
    /// Null when the match yields no drainage area.
    /// </summary>
    public double? DrainageArea { get; }
    public double? MobilityRatio { get; }
    public double? FrontRadiusFt { get; }
    public double OilWellTestRateGroup { get; }
    public double TimeMatchGroup { get; }
    public double MatchResidual { get; }

    /// <summary>
    /// Values are stored as given, with no validation, and cannot change afterwards. Mobility ratio
    /// and front radius stay null unless a radial-composite match supplies them.
    /// </summary>
    internal TypeCurveMatch(
        double permeabilityThickness,
        double skinFactor,
        double? drainageArea,
        double oilWellTestRateGroup,
        double timeMatchGroup,
        double matchResidual,
        double? mobilityRatio = null,
        double? frontRadiusFt = null)
    {
        PermeabilityThickness = permeabilityThickness;
        SkinFactor = skinFactor;
        DrainageArea = drainageArea;
        OilWellTestRateGroup = oilWellTestRateGroup;
        TimeMatchGroup = timeMatchGroup;
        MatchResidual = matchResidual;
        MobilityRatio = mobilityRatio;
        FrontRadiusFt = frontRadiusFt;
    }
}
