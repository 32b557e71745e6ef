/*
 * Immutable record of a steam-override evaluation, holding the flow geometry, shape factor,
 * mobility ratio, override coefficient and vertical sweep exactly as passed in.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Steam;

/// <summary>
/// Result of a steam-override evaluation.
/// </summary>
public sealed class SteamOverrideReport
{
    /// <summary>
    /// Performs no checks; SteamBounds defines ranges for these four numeric quantities.
    /// </summary>
    public SteamOverrideReport(SteamFlowGeometry geometry, double shapeFactor, double mobilityRatio, double overrideCoefficient, double verticalSweep)
    {
        Geometry = geometry;
        ShapeFactor = shapeFactor;
        MobilityRatio = mobilityRatio;
        OverrideCoefficient = overrideCoefficient;
        VerticalSweep = verticalSweep;
    }

    public SteamFlowGeometry Geometry { get; }
    public double ShapeFactor { get; }
    public double MobilityRatio { get; }
    public double OverrideCoefficient { get; }
    public double VerticalSweep { get; }
}
