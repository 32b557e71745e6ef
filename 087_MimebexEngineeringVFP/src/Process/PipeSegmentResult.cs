using Mimebex.Engineering.Process;
using Mimebex.Numerics;

namespace Mimebex.Engineering.VFP.Process;

/// <summary>
/// Result of evaluating a pipe segment.
/// </summary>
public sealed record PipeSegmentResult : UnitResult
{
    /// <param name="outlet">
    /// The downstream material stream through port <c>out</c>.
    /// </param>
    /// <param name="heatDuty">
    /// The heat duty of the segment.
    /// </param>
    /// <param name="potentialEnergyChange">
    /// The potential energy change over the segment.
    /// </param>
    public PipeSegmentResult(
        MaterialStream outlet,
        double heatDuty,
        double potentialEnergyChange)
        : base([new PortFeed<MaterialStream>("out", [outlet])], [], [])
    {
        // The outlet is the only feed, published on port "out"; the other two lists passed to the
        // base are empty. Heat duty and potential-energy change are stored as given, with no sign
        // or range check.
        HeatDuty = heatDuty;
        PotentialEnergyChange = potentialEnergyChange;
    }

    /// <summary>The heat duty of the segment.</summary>
    public double HeatDuty { get; }

    /// <summary>The potential energy change over the segment.</summary>
    public double PotentialEnergyChange { get; }
}
