/*
 * Maps a flowing pressure to a flow rate and gives an upper bound on rate.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Orchestration.Nodal;

public interface IInflowCurve
{

    FlowRate RateAt(Pressure flowingPressure);

    FlowRate MaximumRate { get; }
}
