/*
 * Carries the results of a waterflood-versus-polymer-flood comparison as one immutable record. The
 * constructor copies fourteen doubles into get-only properties and does no checking or arithmetic.
 * Any relation between the figures is therefore up to whoever builds the instance.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Waterflood versus polymer flood estimate: mobility ratios, sweeps, recoveries and slug figures.
/// </summary>
public sealed class PfpmEstimate
{
    /// <summary>
    /// Parameters go in a different order from the properties: both displacement efficiencies come
    /// last, after throughputTimeRatio. Positional callers must follow this signature, not the
    /// property list; named arguments avoid the mix-up.
    /// </summary>
    public PfpmEstimate(double waterMobilityRatio,
                        double polymerMobilityRatio,
                        double waterArealSweep,
                        double polymerArealSweep,
                        double waterVerticalSweep,
                        double polymerVerticalSweep,
                        double waterfloodRecoveryOoip,
                        double polymerRecoveryOoip,
                        double incrementalOoip,
                        double slugFactor,
                        double injectivityRatio,
                        double throughputTimeRatio,
                        double waterDisplacementEfficiency,
                        double polymerDisplacementEfficiency)
    {
        WaterMobilityRatio = waterMobilityRatio;
        PolymerMobilityRatio = polymerMobilityRatio;
        WaterDisplacementEfficiency = waterDisplacementEfficiency;
        PolymerDisplacementEfficiency = polymerDisplacementEfficiency;
        WaterArealSweep = waterArealSweep;
        PolymerArealSweep = polymerArealSweep;
        WaterVerticalSweep = waterVerticalSweep;
        PolymerVerticalSweep = polymerVerticalSweep;
        WaterfloodRecoveryOoip = waterfloodRecoveryOoip;
        PolymerRecoveryOoip = polymerRecoveryOoip;
        IncrementalOoip = incrementalOoip;
        SlugFactor = slugFactor;
        InjectivityRatio = injectivityRatio;
        ThroughputTimeRatio = throughputTimeRatio;
    }

    public double WaterMobilityRatio { get; }
    public double PolymerMobilityRatio { get; }
    public double WaterArealSweep { get; }
    public double PolymerArealSweep { get; }
    public double WaterVerticalSweep { get; }
    public double PolymerVerticalSweep { get; }
    public double WaterfloodRecoveryOoip { get; }
    public double PolymerRecoveryOoip { get; }
    /// <summary>
    /// Stored exactly as passed and not recomputed here from PolymerRecoveryOoip and
    /// WaterfloodRecoveryOoip, so the three values can disagree if the caller supplies figures that
    /// do not match.
    /// </summary>
    public double IncrementalOoip { get; }
    public double SlugFactor { get; }
    public double InjectivityRatio { get; }
    public double ThroughputTimeRatio { get; }
    public double WaterDisplacementEfficiency { get; }
    public double PolymerDisplacementEfficiency { get; }
}
