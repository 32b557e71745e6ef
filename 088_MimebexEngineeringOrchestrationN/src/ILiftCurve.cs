/*
 * Gives the inlet pressure needed to carry a given flow rate.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Orchestration.Nodal;

public interface ILiftCurve
{

    Pressure RequiredInletPressure(FlowRate rate);
}
